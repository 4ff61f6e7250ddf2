// The tests reach the manager's internal event raisers and the forms collection item rules.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
