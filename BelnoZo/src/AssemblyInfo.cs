using System.Runtime.CompilerServices;

// The tests run the client's start-up (AppConfig).
[assembly: InternalsVisibleTo("SoldeLor.Tests")]
