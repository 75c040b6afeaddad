// Stand-in for MenuLib: popup pages with a scroll view of buttons and labels, built on the game's MenuPage.
#nullable enable
using System;
using MenuLib.MonoBehaviors;
using TMPro;
using UnityEngine;

namespace MenuLib
{
    public static class MenuAPI
    {
        /// <summary>
        /// In this stub, cache, dimmer and spacing are ignored, so the page gets no dimmer and no
        /// spacing between rows; MenuLib uses them to show a page dimmer and to space the scroll
        /// view's elements.
        /// </summary>
        public static REPOPopupPage CreateREPOPopupPage(string headerText, REPOPopupPage.PresetSide side, bool cache, bool dimmer, float spacing)
        {
            var go = new GameObject("Page " + headerText, typeof(RectTransform), typeof(MenuPage), typeof(CanvasGroup));
            var page = go.AddComponent<REPOPopupPage>();
            page.side = side;
            page.headerTMP.text = headerText;
            return page;
        }

        public static REPOButton CreateREPOButton(string text, Action onClick, Transform parent)
        {
            REPOButton button = Element<REPOButton>(text, parent);
            button.onClick = onClick;
            return button;
        }

        public static REPOLabel CreateREPOLabel(string text, Transform parent) => Element<REPOLabel>(text, parent);

        private static T Element<T>(string text, Transform parent) where T : REPOElement
        {
            var go = new GameObject(text, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var element = go.AddComponent<T>();
            element.labelTMP.text = text;
            return element;
        }
    }
}

namespace MenuLib.MonoBehaviors
{
    public class REPOElement : MonoBehaviour
    {
        public TextMeshProUGUI labelTMP = new();
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class REPOButton : REPOElement { public Action onClick = () => { }; }
    public class REPOLabel : REPOElement { }
    public class REPOScrollViewElement : MonoBehaviour { public bool visibility = true; }

    public class REPOScrollView : MonoBehaviour { public void UpdateElements() { } } // nothing to lay out

    // Opens over a frame; on Escape, a true from onEscapePressed closes the page.
    public class REPOPopupPage : MonoBehaviour
    {
        public enum PresetSide { Left, Right }

        private static REPOPopupPage? lastOpened;
        private readonly System.Collections.Generic.List<REPOPopupPage> addedOnTop = new();
        public PresetSide side;
        public TextMeshProUGUI headerTMP = new();
        public REPOScrollView scrollView = null!;
        public Func<bool>? onEscapePressed;
        public MenuPage menuPage => GetComponent<MenuPage>();
        public RectTransform rectTransform => (RectTransform)transform;

        private void Awake()
        {
            scrollView = new GameObject("Scroll View", typeof(RectTransform)).AddComponent<REPOScrollView>();
            scrollView.transform.SetParent(transform, false);
        }

        public void AddElementToScrollView(Func<Transform, RectTransform> create) =>
            create(scrollView.transform).gameObject.AddComponent<REPOScrollViewElement>();

        public void OpenPage(bool openOnTop)
        {
            if (openOnTop && lastOpened != null) lastOpened.addedOnTop.Add(this);
            lastOpened = this;
            menuPage.currentPageState = MenuPage.PageState.Opening;
        }

        public void ClosePage(bool closePagesAddedOnTop)
        {
            if (closePagesAddedOnTop) foreach (var p in addedOnTop) if (p != null) p.ClosePage(true);
            menuPage.currentPageState = MenuPage.PageState.Closing;
            Destroy(gameObject);
        }

        private void Update()
        {
            if (menuPage.currentPageState == MenuPage.PageState.Opening) menuPage.currentPageState = MenuPage.PageState.Active;
            if (SemiFunc.InputDown(InputKey.Back) && onEscapePressed?.Invoke() == true) ClosePage(false);
        }
    }
}
