using System.Runtime.CompilerServices;

// The desktop client (BelnoZo) keeps the shell database through DBWriter.
[assembly: InternalsVisibleTo("BelnoZo")]
[assembly: InternalsVisibleTo("SoldeLor.Tests")]
