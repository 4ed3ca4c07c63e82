// Stand-in for Firebase Authentication (Firebase.Auth), a sign-in service that is not rebuilt: an
// anonymous sign-in always succeeds with a new user id.
using System;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public class FirebaseUser
    {
        public string DisplayName { get; internal set; }
        public string UserId { get; internal set; }
    }

    public class FirebaseAuth
    {
        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();

        public Task<FirebaseUser> SignInAnonymouslyAsync()
        {
            return Task.FromResult(new FirebaseUser { DisplayName = "", UserId = Guid.NewGuid().ToString("N") });
        }
    }
}
