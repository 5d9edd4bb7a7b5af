/*
 * Displays one pending friend request as a UI card. SetFriendRequestInfo sets the name, shows the
 * arrow for the request's direction and fills in the localized bottom text, while SetFriendName
 * changes only the name.
 */
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social.FriendCode;
using UnityEngine;
using UnityEngine.UI;

public class FriendRequestCard : MonoBehaviour
{
    private static readonly string FriendCardBottomTextSentLocID = "view__social__friends_code__card_sent_description";
    private static readonly string FriendCardBottomTextReceivedLocID = "view__social__friends_code__card_received_description";

    [SerializeField]
    private Text nameText;

    [SerializeField]
    private Button button;

    [SerializeField]
    private GameObject receivedArrow;

    [SerializeField]
    private GameObject sentArrow;

    [SerializeField]
    private Text bottomText;

    /// <summary>
    /// Exposes the card's button so a caller can attach the action for this request.
    /// </summary>
    public Button FriendRequestButton
    {
        get
        {
            return button;
        }
    }

    public void SetFriendRequestInfo(string name, RequestType requestType)
    {
        nameText.text = name;

        // Only Sent and Received are handled; any other RequestType leaves the arrows and the
        // bottom text as they were.
        switch (requestType)
        {
            case RequestType.Sent:
                receivedArrow.SetActive(false);
                sentArrow.SetActive(true);
                bottomText.text = Localization.Instance.GetLocalizedString(FriendCardBottomTextSentLocID);
                break;
            case RequestType.Received:
                receivedArrow.SetActive(true);
                sentArrow.SetActive(false);
                bottomText.text = Localization.Instance.GetLocalizedString(FriendCardBottomTextReceivedLocID);
                break;
        }
    }

    public void SetFriendName(string name)
    {
        nameText.text = name;
    }
}
