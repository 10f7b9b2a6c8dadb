/*
 * Checks that the singleton base builds a subclass that has only a private constructor, and that
 * both accessors return one instance.
 */
using Utils;
using Xunit;

namespace SoldeLor.Tests.Foundation
{
    public class SingletonTests
    {
        private class Manager : Singleton<Manager>
        {
            private Manager() { }
        }

        [Fact]
        public void BuildsOneInstanceOfAClassWithAPrivateConstructor()
        {
            Assert.NotNull(Manager.Instance);
            Assert.Same(Manager.Instance, Singleton<Manager>.Instance);
        }
    }
}
