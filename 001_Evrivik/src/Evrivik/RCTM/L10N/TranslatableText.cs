using Evrivik.RCTM.Events;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.L10N
{
    /// <summary>
    /// TranslatableText is a UI Element that replaces the Unity UI Text type.
    /// It has, in addition, the ability to translate on the fly keyed strings
    /// depending on the current active locale.
    /// </summary>
    [RequireComponent(typeof(Text))]
    [DisallowMultipleComponent]
    public class TranslatableText : MonoBehaviour, IEventObserver
    {
        [SerializeField]
        [TextArea(1, 10)]
        protected string localizedStringId;
        private Text textToTranslate;

        /// <summary>
        /// Get the localization string
        /// </summary>
        /// <value>The string id.</value>
        public string LocalizedStringId
        {
            get
            {
                return localizedStringId;
            }
            /// <summary>
            /// Sets the localization string.
            /// </summary>
            set
            {
                // A null key is ignored and the previous key stays. An empty key is stored, but
                // ApplyTranslation skips it, so the last translated text remains on screen.
                if (value != null)
                {
                    localizedStringId = value;
                    ApplyTranslation();
                }
            }
        }

        public void Awake()
        {
            EventSystem.Register(this, typeof(LocalizationEvent));
            textToTranslate = gameObject.GetComponent<Text>();

            // The Text reference must be fetched first. Before Awake it is null, so a key set
            // earlier only takes effect here.
            ApplyTranslation();
        }

        public void HandleEvent(IComparable gameEvent, object data)
		{
			if (gameEvent is LocalizationEvent)
			{
				var locEvent = (LocalizationEvent)gameEvent;
				switch (locEvent)
				{
					// Only a locale change triggers a refresh. Other localization events are
					// ignored.
					case LocalizationEvent.LanguageChanged:
						ApplyTranslation();
						break;
				}
			}
		}

        private void ApplyTranslation()
        {
            // If the key is missing or empty, the Text keeps whatever it already shows.
            if (textToTranslate != null && localizedStringId != null && localizedStringId.Length != 0)
            {
                textToTranslate.text = Localization.Instance.GetLocalizedString(localizedStringId);
            }
        }
    }
}
