[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PCBA.Tests")]
