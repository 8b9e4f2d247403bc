using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using Xunit;

namespace MileLio.Branch.BL.Tests
{
    public class LoginTests : BranchTestBase
    {
        [Fact]
        public void Login()
        {
            Assert.Equal("cajero", Facade.CallerUser.NombreUsuario);
            Assert.Equal(1, Facade.Sucursal.IDSucursal);
        }
    }
}
