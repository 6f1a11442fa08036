/*
 * Result codes that the ratification API returns in ScrapResult; the request and response classes
 * in ApiService start that field at Unknown, so a reply that omits it keeps Unknown.
 */
namespace Alpha.Advanced.Ratificacion.Services
{
    public enum AfipScrapResultType
    {
        /// <summary>
        /// RatificarOperacion treats only Success as OK; any other value produces an ERR string
        /// that ends with the value's name.
        /// </summary>
        Success = 0,
        IncorrectCredentials = 1,
        InvalidComboCuit = 2,
        Unknown = 3,
        WrongQueryString = 4,
        RegValueNotFound = 5,
        AccessDenied = 6,
        MalformedCuit = 7,
        InvalidCuit = 8,
        InvalidPassword = 9,
        AfipError = 10,
        PasswordChange = 11,
        OutOfSession = 12,
        NullCookieContainer = 13,
        FacturaPermisosSinCumplidoOPostembarque = 14,
        FacturaCerradaConAnterioridad = 15,
        FacturaNoExistente = 16,
        SessionExpired = 17,
        PermisoEmbarqueErrorBuscar = 18,
        PermisoEmbarqueNingunaFactura = 19,
        PermisoEmbarquePermisoCerrado = 20,
        Captcha = 21,
    }
}
