/*
 * Keeps a static reference to the component that ran Start, returned by GetInstance, and on
 * request runs the review-info coroutine on that component.
 */
using UnityEngine;

public class PlayInAppReview : MonoBehaviour
{
    private static PlayInAppReview Instance;

    private void Start()
    {
        Instance = this;
    }

    public static PlayInAppReview GetInstance()
    {
        if (Instance == null)
        {
            Instance = new GameObject(nameof(PlayInAppReview)).AddComponent<PlayInAppReview>();
        }
        return Instance;
    }

    public void DisplayReviewRequestFlow()
    {
        StartCoroutine(IERequestReviewInfoObject());
    }

    public System.Collections.IEnumerator IERequestReviewInfoObject()
    {
        // No in-app review service here: a stand-in that only says it was asked.
        Debug.Log("[Review] stand-in: in-app review requested, no review service here");
        yield break;
    }

    public System.Collections.IEnumerator IELaunchInAppReviewFlow()
    {
        yield break;
    }
}
