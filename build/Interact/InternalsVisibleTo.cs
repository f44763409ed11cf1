// The editor mesh tools (MeshOptimizerInteract, MeshAnalyzer) are internal; the tests reach them.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]
