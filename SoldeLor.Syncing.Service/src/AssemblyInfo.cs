using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SoldeLor.Tests")]
