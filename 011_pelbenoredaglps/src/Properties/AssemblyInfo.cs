// The tests reach IntegrityCheck, which the host does not see.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
