using System.Net.Http.Headers;

namespace CLCore.Api
{
    // Sesión del usuario. El token lo pone quien hizo el login con Discord.
    public class AuthSession
    {
        public static AuthSession Current { get; } = new AuthSession();

        public string AccessToken { get; set; }

        public bool IsLoggedIn => !string.IsNullOrWhiteSpace(AccessToken);

        // Pone o saca el header Authorization de ApiHttp.Shared según la sesión.
        public static void ApplyToHttp()
        {
            ApiHttp.Shared.DefaultRequestHeaders.Authorization = Current.IsLoggedIn
                ? new AuthenticationHeaderValue("Bearer", Current.AccessToken)
                : null;
        }
    }
}
