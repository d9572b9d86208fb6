using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Daltavo.Util;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using PO = Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel.Operations
{
	/// <summary>
	/// Undoable and redoable operation that will refresh objects for the current ComponentModel document.
	/// We are Currently Refreshing all Objects and Multilingual texts in the Schema, but the schema can
	/// definately be refresed.
	/// </summary>
    class RefreshObjectsOperation : Operation
	{
        /// <summary>
		/// Executes the operation.  And Updates Document with a new Schema refreshed from the log on details found in schema object.
		/// </summary>
		/// <param name="info">The operation information.</param>
		public override void Do(OperationInfo info)
		{
			var root = info.Document.Root;

			//Get the Refresh Objects Dialog...and populate controls from the schema.
			using (var refreshObjectsDlg = new ConnectionControl())
			{
				refreshObjectsDlg.Server = root.ConnectionInfo.Server;
				refreshObjectsDlg.Partition = root.ConnectionInfo.Partition;		
				refreshObjectsDlg.PortNumber = root.ConnectionInfo.PortNumber;
				refreshObjectsDlg.UserName = root.ConnectionInfo.UserName;
				refreshObjectsDlg.Password = root.ConnectionInfo.Password;
	            foreach (Language language in info.Document.Root.Languages)
	            {
	                refreshObjectsDlg.AddLanguage(language);
	            }
				// The dialog starts with the stored connection, the document's languages and the
				// stored refresh choices. When the user confirms, the edited values are written
				// back to the document.
				refreshObjectsDlg.ShouldRefreshMultilingualTexts = root.ConnectionInfo.ShouldRefreshMultilingualTexts;
				refreshObjectsDlg.ShouldRefreshSchema = root.ConnectionInfo.ShouldRefreshSchema;					

				bool isOk;
				using (var dialog = new DialogBox(refreshObjectsDlg))
				{
					isOk = dialog.ShowDialog() == DialogResult.OK;
				}

				// Attempt to Refresh if the dialog is OK.
	            if (isOk)
				{
					// Populate the Persistent Schema with Server infomation.
					info.Result.DocumentModified = true;
					root.ConnectionInfo.Server = refreshObjectsDlg.Server;
	                root.ConnectionInfo.Partition = refreshObjectsDlg.Partition;				
	                root.ConnectionInfo.PortNumber = refreshObjectsDlg.PortNumber;
	                root.ConnectionInfo.UserName = refreshObjectsDlg.UserName;
					root.ConnectionInfo.Password = refreshObjectsDlg.Password;
					root.ConnectionInfo.ShouldRefreshMultilingualTexts =  refreshObjectsDlg.ShouldRefreshMultilingualTexts;
					root.ConnectionInfo.ShouldRefreshSchema =  refreshObjectsDlg.ShouldRefreshSchema;

					ReadSchemaOptions readSchemaOptions = new ReadSchemaOptions();
					readSchemaOptions.Resources = root.ConnectionInfo.ShouldRefreshMultilingualTexts;
					readSchemaOptions.Schema = root.ConnectionInfo.ShouldRefreshSchema;

					// Need To Refresh Multilingual that relates to the list of languages that were selected for all resources.
					// And The Schema for the default language only.
	                var selectedLangs = new List<Language>(refreshObjectsDlg.SelectedLanguages);
	                // selectedLangs decides which languages get their multilingual texts
	                // refreshed. The languages list can also include the default language, which
	                // is used for the schema refresh.
	                var languages = new List<Language>(selectedLangs);

	                // Add the default language to the list of languages if it is already not there.
	                Language defLang = GetDefaultLanguage(info.Document);
	                // The schema is read in the default language only, so that language is added
	                // to the list when a schema refresh is requested.
	                if(readSchemaOptions.Schema && defLang != null && !languages.Contains(defLang))
	                {
	                    languages.Add(defLang);
	                }

					var refreshSchema = readSchemaOptions.Schema;
					var refreshRes = readSchemaOptions.Resources;

					if (refreshSchema || refreshRes)
					{
						// A schema refresh needs a default language. Here the list is empty, which
						// means the document has no languages and none were selected.
						if (languages.Count == 0 && refreshSchema != false)
						{
							Utility.ShowError(Resources.ServerSynchronisationFailedNoLanguageDefined);
						}
						else
						{
							WorkUnit.Run(delegate(IProgress p)
							{
								// Set the progress bar...to the number of Schema Objects
								// Multiply by the number or languages if Multilingual Resources is to be refreshed.
								p.MinValue = 0;
								
								PO.Connection root2 = root.ConnectionInfo;

								foreach (PO.Language language in languages)
								{
									// The options are reset for each language. The schema is
									// refreshed only for the default language, and texts only for
									// the languages the user selected.
									readSchemaOptions.Schema = refreshSchema && language == defLang;
									readSchemaOptions.Resources = refreshRes && selectedLangs.Contains(language);
										
									// If there is nothing to do, skip the current language.
									if(!readSchemaOptions.Schema && !readSchemaOptions.Resources)
									{
										continue;
									}

									String status = root2.Server + ":" + root2.PortNumber + "/" + root2.Partition + "/" + language.DaltavoName;
								
									// All objects are reread for each language, so the progress
									// bar restarts for every pass over the list.
									PersistentObject[] pos = info.Document.GetObjects(null);

									p.CurrentValue = 0;
							
									p.MaxValue = pos.Length;

									p.Title= Resources.SchemaRefreshMsg1Connecting;
									
									p.Message = string.Format(Resources.SchemaRefreshMsg2Connecting, status);

									// Each language needs its own server connection, because the
									// language is part of what the connection is created with.
									var server = new SchemaModel.Server(root2.Server, root2.PortNumber, root2.Partition, language.DaltavoName);
									try
									{
										server.Connect(root2.UserName, root2.Password);
										
										// Refresh each Persistent Object.
										foreach (PersistentObject po in pos)
										{
											p.CurrentValue = p.CurrentValue + 1;
											p.Title = string.Format(Resources.SchemaRefreshMsg1Connected, status);
											p.Message = string.Format(Resources.SchemaRefreshMsg2Connected, po.LocalName);
											info.Document.Refresh(po, server, readSchemaOptions);
										}
									}
									finally
									{
										// The connection is disposed even when connecting or a
										// refresh fails, and a failure ends the loop over the
										// languages.
										server.Dispose();
									}
								}
							});

							// Refresh the Screen...
							info.Document.EntityContainer.RootEntity.Refresh(EntityRefreshBehaviour.AllSubEntities);
						}
					}
				}
			}
		}

        /// <summary>
        /// Get the default language or the first language.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>Returns the default language or the first language.</returns>
        Language GetDefaultLanguage(Document document)
        {
            Language defLanguage = null;
            if (document.Root.Languages.Count > 0)
            {
                // The first language is the fallback when none is marked as default. For an empty
                // collection the method returns null.
                defLanguage = document.Root.Languages[0];
            }
            foreach (Language language in document.Root.Languages)
            {
                if (language.IsDefault)
                {
                    defLanguage = language;
                    break;
                }
            }
            return defLanguage;
        }
	}
}
