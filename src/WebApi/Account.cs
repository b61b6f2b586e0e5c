using System;

using Newtonsoft.Json.Linq;

namespace Ixvalin.WebApi
{
    /// <summary>
    /// Signs a user in by name and password; UserData holds the user the server issued.
    /// </summary>
    public sealed class SignIn : ApiRequest
    {
        public SignIn(string name, string pwd)
            : base(JsonPost(Server + "/users/signin", new JObject { { "name", name }, { "pwd", pwd } }.ToString()))
        { }

        public PrivateUserData UserData { get; private set; }

        protected override void OnAnswer(JToken answer)
        {
            UserData = new PrivateUserData
            {
                // Local time, as the remembered user's expiry is compared with DateTime.Now.
                expiration = answer["expiration"].Value<DateTime>().ToLocalTime(),
                token = answer["token"].Value<string>(),
                uuid = answer["uuid"].Value<int>(),
                name = answer["name"].Value<string>(),
                email = answer["email"].Value<string>(),
            };
        }
    } // SignIn

    /// <summary>
    /// Creates an account; the answer carries nothing the app keeps.
    /// </summary>
    public sealed class SignUp : ApiRequest
    {
        public SignUp(string name, string email, string pwd)
            : base(JsonPost(Server + "/users/signup", new JObject { { "name", name }, { "email", email }, { "pwd", pwd } }.ToString()))
        { }
    } // SignUp

    /// <summary>
    /// Asks the server to send a password reset e-mail to the address.
    /// </summary>
    public sealed class ResetPassword : ApiRequest
    {
        public ResetPassword(string email)
            : base(JsonPost(Server + "/users/reset", new JObject { { "email", email } }.ToString()))
        { }
    } // ResetPassword
} // Ixvalin.WebApi
