// The licence services are internal; Interact's physics server launch (XdeServer) and the tests reach them.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Interact")]
[assembly: InternalsVisibleTo("Tests")]
