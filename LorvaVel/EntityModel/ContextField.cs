using System;
using System.Collections.Generic;

namespace LorvaVel.EntityModel
{
	/// <summary>
	/// Provides localised texts (<i>e.g.</i> labels and help-text) for a single <see cref="Field"/> in the current DALTAVO partition.
	/// </summary>
	/// <remarks>
	/// <p>Will only ever have a value if a dynamic LemGen model loaded. If you attempt to retrieve
	/// these values from a compiled model, you will just read <c>""</c>.</p>
	/// </remarks>
	public struct ContextField : IDynamicResource
	{
        readonly CultureSpecific owner;
        readonly Field field;

        internal ContextField(CultureSpecific owner, Field field)
        {
            this.owner = owner;
            this.field = field;
        }

		#region Properties

        /// <summary>
        /// Each field owns six consecutive resource slots from its ResourceId: 0 label, 1 to 3
        /// headings, 4 help text, 5 description; for example ResourceId 100 puts Description at
        /// 105. A negative ResourceId always gives "".
        /// </summary>
        string GetResource(int localId)
        {
            var res = "";
            if (field.ResourceId >= 0)
                res = owner[field.ResourceId + localId, this];
            return res;
        }

        /// <summary>Field label in the current language.</summary>
        /// <remarks>
        ///  <para>Set to <c>""</c> if property is not defined in model xml.</para>
        /// </remarks>
        public string Label
        { get { return GetResource(0); } }

        /// <summary>Field column heading level 1 in the current language.</summary>
        /// <remarks>
        ///  <para>Set to <c>""</c> if property is not defined in model xml.</para>
        /// </remarks>
        public string Heading1
        { get { return GetResource(1); } }

        /// <summary>Field column heading level 2 in the current language.</summary>
        /// <remarks>
        ///  <para>Set to <c>""</c> if property is not defined in model xml.</para>
        /// </remarks>
        public string Heading2
        { get { return GetResource(2); } }

        /// <summary>Field column heading level 3 in the current language.</summary>
        /// <remarks>
        ///  <para>Set to <c>""</c> if property is not defined in model xml.</para>
        /// </remarks>
        public string Heading3
        { get { return GetResource(3); } }

        /// <summary>Field help text in the current language.</summary>
        /// <remarks>
        ///  <para>Set to <c>""</c> if property is not defined in model xml.</para>
        /// </remarks>
        public string HelpText
        { get { return GetResource(4); } }

        /// <summary>Field description in the current language.</summary>
        /// <remarks>
        ///  <para>Set to <c>""</c> if property is not defined in model xml.</para>
        /// </remarks>
        public string Description
        { get { return GetResource(5); } }

		#endregion

        #region IDynamicResource Members

        /// <summary>
        /// Fetches texts for all given fields in one server call and returns six strings per
        /// field's ResourceId, in the same order as GetResource offsets.
        /// </summary>
        IDictionary<int, string[]> IDynamicResource.Retrieve(Context context, params IDynamicResource[] objects)
        {
            var dict = new Dictionary<int, string[]>();

            // Every object passed in must be a ContextField, or the foreach casts throw.
            using (var s = context.GetSession(this, true))
            {
                var u = new LNUtil((LorvaVel.Session)s);
                LorvaVel.Function f = u.Function("LOSY056");

                LNField<string> name = u.Field<string>("NAME_FLD", LorvaVel.FieldType.Alpha, 10, false);
                LNField<string> type = u.Field<string>("TYPE_FLD", LorvaVel.FieldType.Alpha, 1, false);
                LNField<int> length = u.Field<int>("LENG_FLD", LorvaVel.FieldType.Signed, 7, 0);
                LNField<int> decimals = u.Field<int>("DECP_FLD", LorvaVel.FieldType.Signed, 3, 0);
                LNField<string> lngDesc = u.Field<string>("DESC_FLD", LorvaVel.FieldType.Alpha, 40, true);
                LNField<string> referenceField = u.Field<string>("REFF_FLD", LorvaVel.FieldType.Alpha, 10, false);

                LNField<string> editCode = u.Field<string>("EDIT_FLD", LorvaVel.FieldType.Alpha, 20, true);
                LNField<string> defaultValue = u.Field<string>("DEFL_FLD", LorvaVel.FieldType.Alpha, 20, true);
                LNField<string> label = u.Field<string>("LABL_FLD", LorvaVel.FieldType.Alpha, 15, true);
                LNField<string> heading1 = u.Field<string>("COL1_FLD", LorvaVel.FieldType.Alpha, 20, true);
                LNField<string> heading2 = u.Field<string>("COL2_FLD", LorvaVel.FieldType.Alpha, 20, true);
                LNField<string> heading3 = u.Field<string>("COL3_FLD", LorvaVel.FieldType.Alpha, 20, true);
                LNField<string> inputAttributes = u.Field<string>("INPA_FLD", LorvaVel.FieldType.Alpha, 40, true);
                LNField<string> keyboardShift = u.Field<string>("KBSH_FLD", LorvaVel.FieldType.Alpha, 1, true);

                LNField<string> retCode = u.Field<string>("RETC_FLD", LorvaVel.FieldType.Alpha, 2, false);
                LNField<string> opt_all = u.Field<string>("ALL_FLD", LorvaVel.FieldType.Alpha, 1, false);
                LNField<string> opt_detail = u.Field<string>("DET_FLD", LorvaVel.FieldType.Alpha, 1, false);
                LNField<string> returnCode = u.Field<string>("RETCODE", LorvaVel.FieldType.Alpha, 2, false);
                LNField<string> lastField = u.Field<string>("LASTFIELD", LorvaVel.FieldType.Alpha, 10, false);

                var listOutFields1 = new LorvaVel.Field[] { retCode, name, type, length, decimals, lngDesc, referenceField };
                var listOutFields2 = new LorvaVel.Field[] { retCode, name, editCode, defaultValue, label, heading1, heading2, heading3, inputAttributes, keyboardShift };
                var listOutFields3 = new LorvaVel.Field[] { retCode, name, type, length, decimals, lngDesc, referenceField, editCode, defaultValue, label, heading1, heading2, heading3, inputAttributes, keyboardShift };

                LNList listIn = u.List(f, "LIST_IN", name);
                listIn.Clear();

                // Each field is queued as input and given six empty strings first, so fields the
                // server does not answer still get "" rather than no entry.
                foreach (ContextField r in objects)
                {
                    name.Value = r.field.Name;
                    listIn.AddEntry();
                    var info = new string[6];
                    for (int x = 0; x < info.Length; x++)
                        info[x] = "";
                    dict[r.field.ResourceId] = info;
                }

                LNList listOut1 = u.List(f, "LIST_OUT1", listOutFields1);
                LNList listOut2 = u.List(f, "LIST_OUT2", listOutFields2);
                LNList listOut3 = u.List(f, "LIST_OUT3", listOutFields3);

                listOut1.Clear();
                listOut2.Clear();
                listOut3.Clear();

                // Requests detail mode "A" for the listed fields only, starting with an empty last
                // field.
                opt_all.Value = "N";
                opt_detail.Value = "A";
                lastField.Value = "";

                f.PassFields(opt_all, opt_detail, lastField);
                f.ReceiveFields(returnCode, lastField);
                f.Call();

                // Any return code other than "OK" throws with the function's messages and no texts
                // are returned.
                if (f.ReturnCode != "OK")
                    throw new OperationException(f.Messages);

                var session = (Session)s;

                // Assumes the output list comes back in the order the names were sent; it stops
                // early if fewer rows are returned, leaving the rest as "".
                foreach (ContextField r in objects)
                {
                    if (!listOut3.MoveNext())
                        break;

                    if (retCode.Value == "OK")
                    {
                        // Help text is read from the session's field definition, not the list,
                        // with lines joined by CRLF.
                        var details = session.FieldDefinition(r.field.Name).HelpText();
                        var info = dict[r.field.ResourceId];

                        // The order must match the GetResource offsets 0 to 5.
                        var vals = new string[] {
                            label.Value, heading1.Value, heading2.Value, heading3.Value,
                            details != null ? String.Join("\r\n", details) : "",
                            lngDesc.Value
                        };
                        for (int x = 0; x < info.Length; x++)
                            info[x] = vals[x];
                    }
                }
            }

            return dict;
        }

        ///<summary>
        ///Get resource id for this object. Each dynamic resource object have a unique integer id. For example, <see cref="ContextField.Description"/> of
        ///a field would have a property like this: <c>fields['CUSNO'] = &lt;unique integer)</c>
        ///</summary>
        ///<remarks>
        ///If you override <see cref="IDynamicResource"/>, you MUST return a valid id for <see cref="ResourceId"/> because it is uses
        ///this <c>id</c> to map to the retrieved resouces values.<br/><br/>
        ///For example, this class, <see cref="ContextField"/> retrieve resources for the context field description. If the
        ///returned <c>id</c> was 100, then the description property value for the field would be mapped to
        ///the description value stored in the model, in the resource array.
        ///</remarks>
        int IDynamicResource.ResourceId
        {
            get { return field.ResourceId; }
        }
        #endregion
    }
}
