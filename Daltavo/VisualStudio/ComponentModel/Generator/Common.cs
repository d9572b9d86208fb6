/*
 * Contracts telling the generator whether a member implements an interface and how resources are
 * numbered, held and embedded.
 */
namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    using Daltavo.VisualStudio.ComponentModel;

    internal interface ICodeMemberInfo
	{
		bool ImplementInterface { get; }
    }

    internal interface IResourceInfo
    {
        int ResourceId { get; }
        int ResourceCount { get; }
        MTextRuntimeContainer TextContainer { get; }
        bool EmbedResources { get; }
    }
}
