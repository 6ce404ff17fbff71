namespace CLCore.Api
{
    public static class ApiConfig
    {
        // Todas las llamadas al API salen de CLServerConfig.APIBaseUri (setting ApiBaseUri).
        public static string Url(string relativePath)
        {
            return CLServerConfig.APIBaseUri.TrimEnd('/') + "/" + relativePath.TrimStart('/');
        }
    }
}
