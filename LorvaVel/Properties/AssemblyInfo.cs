using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]
[assembly: InternalsVisibleTo("Daltavo")]
[assembly: InternalsVisibleTo("Daltavo.VisualStudio")]
