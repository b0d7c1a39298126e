// The tests drive the pages' internal transfer calls and filters as the pages do.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
