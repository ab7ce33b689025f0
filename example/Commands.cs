// A player's commands, one a line: each acts on the running scene, then game time moves (one frame, or the
// seconds of wait). The start reads them from standard input; the tests call Run the same way.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using DalraVo.TransportLayer;
using RuntimeInspectorNamespace;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static class Commands
{
    public const string Usage = "commands: tap NAME | type NAME [TEXT] | touch X Y | release | swipe PAGE | ad watch | ad close"
        + " | pick PATH | cancel | back | send OBJECT METHOD [TEXT] | edit FIELD VALUE | wait SECONDS | screen | quit";

    // Runs one command line and returns what it prints (empty when nothing).
    public static string Run(string line)
    {
        string[] words = line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        string output = "";
        int frames = 1;
        try
        {
            switch (words[0] + "/" + (words.Length - 1))
            {
                case "tap/1":
                    output = Tap(words[1]);
                    break;
                case "type/1":
                case "type/2":
                    output = Type(words[1], words.Length > 2 ? words[2] : "");
                    break;
                case "touch/2":
                    Input.SetTouch(new Vector2(Number(words[1]), Number(words[2])));
                    break;
                case "release/0":
                    Input.ClearTouch();
                    break;
                case "swipe/1":
                    output = Swipe(int.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "ad/1":
                    output = Ad(words[1]);
                    break;
                case "pick/1":
                case "pick/2":
                    output = FileBrowser.IsOpen ? "" : "no file dialog is open";
                    FileBrowser.Pick(line.Trim().Substring(4).Trim());
                    break;
                case "cancel/0":
                    output = FileBrowser.IsOpen ? "" : "no file dialog is open";
                    FileBrowser.Cancel();
                    break;
                case "back/0":
                    Input.PressKey(KeyCode.Escape);
                    break;
                case "wait/1":
                    frames = (int)Math.Round(Number(words[1]) * 60f);
                    break;
                case "send/2":
                    output = Send(words[1], words[2]);
                    break;
                case "edit/2":
                    output = Edit(words[1], words[2]);
                    break;
                case "screen/0":
                    output = Screen();
                    break;
                case "quit/0":
                    Application.Quit();
                    return "";
                default:
                    return Usage;
            }
        }
        catch (FormatException)
        {
            return Usage;
        }
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Frame();
        }
        return output;
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    // A button's click or a toggle's flip, on the active object of that name; the one on the top panel first.
    private static string Tap(string name)
    {
        Selectable control = Topmost(UnityEngine.Object.FindObjectsOfType<Selectable>().Where(s => s.name == name && (s is Button || s is Toggle) && Shown(s)));
        if (control == null)
        {
            return "no button or toggle named " + name + " on screen";
        }
        if (!control.interactable)
        {
            return name + " is not interactable";
        }
        Guard(() =>
        {
            if (control is Button button)
            {
                button.onClick.Invoke();
            }
            else
            {
                ((Toggle)control).isOn = !((Toggle)control).isOn;
            }
        });
        return "";
    }

    private static string Type(string name, string text)
    {
        Selectable field = Topmost(UnityEngine.Object.FindObjectsOfType<Selectable>().Where(s => s.name == name && (s is TMP_InputField || s is InputField) && Shown(s)));
        if (field is TMP_InputField tmpField)
        {
            tmpField.text = text;
            Guard(() => tmpField.onEndEdit.Invoke(text));
            return "";
        }
        if (field is InputField inputField)
        {
            inputField.text = text;
            return "";
        }
        return "no input field named " + name + " on screen";
    }

    private static string Swipe(int page)
    {
        HorizontalScrollSnap scrollSnap = UnityEngine.Object.FindObjectOfType<HorizontalScrollSnap>();
        if (scrollSnap == null)
        {
            return "no page view on screen";
        }
        Guard(() => scrollSnap.GoToScreen(page));
        return "";
    }

    private static string Ad(string answer)
    {
        if (answer != "watch" && answer != "close")
        {
            return Usage;
        }
        if (!TransportLayer.AdManager.IsRewardedAdOpen)
        {
            return "no rewarded ad is open";
        }
        Guard(() => TransportLayer.AdManager.AnswerRewardedAd(answer == "watch"));
        return "";
    }

    // The game's exceptions are logged and play goes on, as in the engine.
    // What a web page hosting the game does: a message to an active object by its name, with an optional text.
    private static string Send(string objectName, string call)
    {
        string[] parts = call.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        Transform target = UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == objectName);
        if (target == null)
        {
            return "no object named " + objectName;
        }
        Guard(() => target.gameObject.SendMessage(parts[0], parts.Length > 1 ? parts[1] : null, SendMessageOptions.DontRequireReceiver));
        return "";
    }

    // The open inspector's field editor: sets a field of the object it shows.
    private static string Edit(string field, string value)
    {
        RuntimeInspector inspector = UnityEngine.Object.FindObjectOfType<RuntimeInspector>();
        object inspected = inspector != null ? inspector.InspectedObject : null;
        FieldInfo info = inspected != null ? inspected.GetType().GetField(field) : null;
        if (info == null)
        {
            return "no inspected field named " + field;
        }
        Guard(() => info.SetValue(inspected, Convert.ChangeType(value, info.FieldType, CultureInfo.InvariantCulture)));
        return "";
    }

    private static void Guard(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // The control on the top panel or popup, else one outside the panels (the tools), else the last found.
    private static T Topmost<T>(IEnumerable<T> controls) where T : Component
    {
        Panel.Type top = UIManager.Instance ? UIManager.Instance.GetTopPanelOrPopupType() : Panel.Type.None;
        // A popup's filter covers the panels beneath it: then only the popup and the tools can be reached.
        bool popupOnTop = UIManager.Instance && top != UIManager.Instance.GetCurrentPanelType();
        return controls.Where(c => !popupOnTop || Rank(c.GetComponentInParent<Panel>(), top) >= 2)
            .OrderBy(c => Rank(c.GetComponentInParent<Panel>(), top)).LastOrDefault();
    }

    private static int Rank(Panel panel, Panel.Type top)
    {
        return panel == null ? 2 : panel.panelType == top ? 3 : panel.isCurrentlyPopup ? 1 : 0;
    }

    // The open panels, each with its active texts, input fields, buttons and toggles; then what is on screen
    // outside the panels (the tools), and the open ad or file dialog.
    public static string Screen()
    {
        var text = new StringBuilder();
        Panel.Type top = UIManager.Instance ? UIManager.Instance.GetTopPanelOrPopupType() : Panel.Type.None;
        foreach (Panel panel in UnityEngine.Object.FindObjectsOfType<Panel>())
        {
            text.AppendLine("[" + panel.panelType + "] " + panel.name + (panel.isCurrentlyPopup ? " (popup)" : "") + (panel.panelType == top ? " (top)" : ""));
            Describe(panel.gameObject.GetComponentsInChildren<Component>(), text);
        }
        Component[] others = UnityEngine.Object.FindObjectsOfType<Component>()
            .Where(c => c.transform is RectTransform && c.GetComponentInParent<Panel>() == null).ToArray();
        if (others.Any(c => c is Selectable || c is Text))
        {
            text.AppendLine("[tools]");
            Describe(others, text);
        }
        if (TransportLayer.AdManager.IsRewardedAdOpen)
        {
            text.AppendLine("[ad] a rewarded ad is playing (ad watch | ad close)");
        }
        if (FileBrowser.IsOpen)
        {
            text.AppendLine("[file dialog] open (pick PATH | cancel)");
        }
        return text.ToString().TrimEnd();
    }

    // On screen: active, not scaled to nothing, faded out or moved off the screen, and on the page shown.
    private static bool Shown(Component c)
    {
        if (!c.gameObject.activeInHierarchy || c is Graphic graphic && graphic.color.a <= 0f)
        {
            return false;
        }
        for (Transform t = c.transform; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            HorizontalScrollSnap pages = t.parent != null && t.parent.parent != null ? t.parent.parent.GetComponent<HorizontalScrollSnap>() : null;
            if (t.localScale.x == 0f || t.localScale.y == 0f || group != null && group.alpha <= 0f || pages != null && t.GetSiblingIndex() != pages.CurrentPage)
            {
                return false;
            }
            // The offset from the screen's centre counts the anchors (a top-anchored banner above the top is hidden).
            if (t is RectTransform r)
            {
                Vector2 anchor = (r.anchorMin + r.anchorMax) / 2f - new Vector2(0.5f, 0.5f);
                if (Math.Abs(r.anchoredPosition.x + anchor.x * UnityEngine.Screen.width) - r.sizeDelta.x / 2f >= UnityEngine.Screen.width / 2f
                    || Math.Abs(r.anchoredPosition.y + anchor.y * UnityEngine.Screen.height) - r.sizeDelta.y / 2f >= UnityEngine.Screen.height / 2f)
                {
                    return false;
                }
            }
        }
        return true;
    }

    private static void Describe(IEnumerable<Component> components, StringBuilder text)
    {
        var controls = new List<string>();
        foreach (Component c in components.Where(Shown))
        {
            string shown = c is TMP_Text tmp ? tmp.text : c is Text legacy ? legacy.text
                : c is TMP_InputField tmpField ? tmpField.text : c is InputField field ? field.text : null;
            // A shadow copy repeats the text under it.
            if ((!string.IsNullOrEmpty(shown) || c is Selectable && shown != null) && !c.name.EndsWith("ShadowText"))
            {
                text.AppendLine("  " + c.name + (c is Selectable ? " = " : ": ") + shown.Replace("\n", " / "));
            }
            if (c is Button button)
            {
                controls.Add(c.name + (button.interactable ? "" : " (off)"));
            }
            else if (c is Toggle toggle)
            {
                controls.Add(c.name + (toggle.isOn ? " [on]" : " [off]"));
            }
        }
        if (controls.Count > 0)
        {
            text.AppendLine("  buttons: " + string.Join(", ", controls));
        }
    }
}
