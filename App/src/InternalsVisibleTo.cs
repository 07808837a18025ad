using System.Runtime.CompilerServices;

// The tests (tests/Tests.csproj) use the App's internal classes, such as the PIN cache records and
// the logout interval codes.
[assembly: InternalsVisibleTo("Tests")]
