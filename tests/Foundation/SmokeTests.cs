using Xunit;
namespace SoldeLor.Tests.Foundation
{
    public class SmokeTests { [Fact] public void Runs() { Assert.True(true); } }
}
