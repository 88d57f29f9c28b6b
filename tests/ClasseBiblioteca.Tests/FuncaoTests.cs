using ClasseBiblioteca;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    public class FuncaoTests
    {
        [Fact]
        public void ConverteHexadecimalEInteiroIdaEVolta()
        {
            Assert.Equal(255, Funcao.ConverteHexadecimalEmInteiro("FF"));
            Assert.Equal("ff", Funcao.ConverteInteiroEmHexadecimal("255"));
        }
    }
}
