/*
 * Fetches 150x150 Facebook profile pictures and hands the texture to a callback. Pictures for the
 * current player and their friends go through a PlayerPrefs-backed cache that is refreshed after a
 * week. All other users are fetched fresh each time and not stored.
 */
using System;
using Facebook.Unity;
using UnityEngine;

class FacebookTextureCache : Singleton<FacebookTextureCache>
{
    public void GetPicture(string fbUserID, textureCallback callback)
    {
        // Only these IDs use the cache, so the number of stored pictures is bounded by the friend
        // list.
        bool isCachedOrFriend = UserState.CurrentPlayer.fbUserID == fbUserID || UserState.CurrentPlayer.fbFriendIds.Contains(fbUserID);

        if (isCachedOrFriend)
            GetCachedPicture(fbUserID, callback);

        else
            GetFreshPicture(fbUserID, callback);
    }

    /// <summary>
    /// Invalidates <see cref="FacebookTextureCache"/> for a given Facebook's ID.
    /// </summary>
    /// <param name="fbId">Facebook ID to be deleted.</param>
    public void InvalidateCache(string fbId)
    {
        Texture2DLoadSave.Delete(fbId);
    }

    private void GetFreshPicture(string fbId, textureCallback callback)
    {
        FB.API(string.Format("/{0}/picture?width=150&height=150", fbId), HttpMethod.GET, pictureResult => 
        {
            var texture = pictureResult.Texture;
            if (callback != null) 
                callback(texture);
        });
    }

    private void GetCachedPicture(string fbId, textureCallback callback)
    {
        DateTime storedTime;
        var storedPicture = Texture2DLoadSave.Load(fbId, out storedTime);

        // When texture is already stored and stored time is less than 7 days, let's use it
        if (storedPicture != null && (DateTime.Now - storedTime).Days < 7)
        {
            if (callback != null)
                callback(storedPicture);
        }
        else
        {
            // On a miss or a stale entry, the fetched texture overwrites the entry and resets its
            // timestamp. A null result leaves the old entry in place and still reaches the
            // callback.
            GetFreshPicture(fbId, texture =>
            {
                if (texture != null)
                    Texture2DLoadSave.Save(texture, fbId);

                if (callback != null)
                    callback(texture);
            });
        }
    }

    public delegate void textureCallback(Texture2D texture);
}
