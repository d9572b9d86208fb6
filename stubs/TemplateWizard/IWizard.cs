// Stand-in for the template wizard interface that Visual Studio ships with its template engine
// (Microsoft.VisualStudio.TemplateWizardInterface, not served by any package registry): the
// interface the Daltavo wizard base implements and the kind of run it is told about. Linked into
// the Visual Studio package build; Visual Studio itself casts to its own type of this name.
using System.Collections.Generic;

namespace Microsoft.VisualStudio.TemplateWizard
{
    /// <summary>
    /// What the template engine is creating when it starts a wizard.
    /// </summary>
    public enum WizardRunKind
    {
        AsNewItem = 1,
        AsNewProject = 2,
        AsMultiProject = 3,
    }

    /// <summary>
    /// Called by the template engine while it adds a templated item or project.
    /// </summary>
    public interface IWizard
    {
        void BeforeOpeningFile(EnvDTE.ProjectItem projectItem);

        void ProjectFinishedGenerating(EnvDTE.Project project);

        void ProjectItemFinishedGenerating(EnvDTE.ProjectItem projectItem);

        void RunFinished();

        void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams);

        bool ShouldAddProjectItem(string filePath);
    }
}
