/*
 * Declares an MSTest class holding one empty test method, which passes when run.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace TestDemo
{
    [TestClass]
    public class UnitTest1
    {
        public UnitTest1()
        {
        }

        [TestMethod]
        public void TestMethod1()
        {
        }
    }
}
