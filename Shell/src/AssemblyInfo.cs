using System.Runtime.CompilerServices;

// The desktop client (015) keeps the shell database through DBWriter.
[assembly: InternalsVisibleTo("BelnoZo")]
[assembly: InternalsVisibleTo("SoldeLor.Tests")]
