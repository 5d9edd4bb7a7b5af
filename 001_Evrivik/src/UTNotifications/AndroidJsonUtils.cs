/*
 * Turns notification buttons and their string user data into SimpleJSON nodes. The collection
 * overload builds an array of objects, each with a title and, when user data exists, a nested
 * userData object made by the dictionary overload. Both overloads return null rather than an empty
 * node for null or empty input.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace UTNotifications
{
	public class Button
	{
		public string title;
		public IDictionary<string, string> userData;

		public Button(string title, IDictionary<string, string> userData = null)
		{
			this.title = title;
			this.userData = userData;
		}
	}

    public sealed class JsonUtils
    {
	    public static JSONArray ToJson(ICollection<Button> buttons)
        {
            if (buttons == null || buttons.Count == 0)
            {
                return null;
            }

            JSONArray jsonButtons = new JSONArray();
            foreach (Button button in buttons)
            {
	            JSONClass notification = new JSONClass();
	            notification.Add("title", button.title);
	            JSONNode jsonUserData = ToJson(button.userData);
	            // A button whose user data is null or empty gets no userData key at all, not an
	            // empty object.
	            if (jsonUserData != null)
	            {
		            notification.Add("userData", jsonUserData);
	            }
	            jsonButtons.Add(notification);
            }
            return jsonButtons;
        }

        public static JSONNode ToJson(IDictionary<string, string> userData)
        {
            if (userData == null || userData.Count == 0)
            {
                return null;
            }
            var notification = new JSONClass();
            foreach (var userDataItem in userData)
            {
                // Each value is wrapped as JSONData, so every entry is a string under its
                // dictionary key.
                notification.Add(userDataItem.Key, new JSONData(userDataItem.Value));
            }
            return notification;
        }
    }
}
