/*
 * Checks that SecurityServices.Set, with the key and 256 that frmLoginADV uses, changes a text
 * containing non-ASCII letters, and that UnSet with the same arguments returns it unchanged.
 */
using Alpha.Advanced.Ratificacion.UI;
using Xunit;

namespace Alpha.Advanced.Ratificacion.Tests
{
    public class SecurityServicesTests
    {
        [Fact]
        public void ClaveGuardadaPorElLoginSeRecuperaConLaMismaLlave()
        {
            string cifrada = SecurityServices.Set("clave Ñandú 123", "CLAVE_PLACEHOLDER", 256);

            Assert.NotEqual("clave Ñandú 123", cifrada);
            Assert.Equal("clave Ñandú 123", SecurityServices.UnSet(cifrada, "CLAVE_PLACEHOLDER", 256));
        }
    }
}
