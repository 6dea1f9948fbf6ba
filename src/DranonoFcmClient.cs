using System;
using UnityEngine;

/// <summary>
/// Push token stub; always reports a null token.
/// </summary>
public static class DranonoFcmClient {
    /// <summary>
    /// The callback runs right away, with null, and a null callback is ignored.
    /// </summary>
    public static void FetchToken(Action<string> onToken) {
        if (onToken == null) {
            return;
        }
        onToken(null);
    }
}
