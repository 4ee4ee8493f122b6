// Stand-in for the engine's Social API (UnityEngine.SocialPlatforms): the local player, signed in at once.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    internal class LocalUser : ILocalUser
    {
        public void Authenticate(Action<bool> callback)
        {
            callback(true);
        }
    }
}
