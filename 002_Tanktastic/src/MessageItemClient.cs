/*
 * Keeps a list of short-lived on-screen chat and event lines and shows them in an NGUI text list.
 * Each show method builds a line, appends it, redraws the whole list through showText, and then
 * starts a coroutine that removes that same line after a delay and redraws again. Event lines
 * combine localized phrases with NGUI colour tags, where [rrggbb] starts a colour and [-] ends it.
 * Event lines stay for 3 seconds, while showChatMessage takes its delay from the caller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MessageItemClient : MonoBehaviour
{
    public UITextList TextList;
    public UILabel textLabel;
    public UILabel lblTemp;
    public Transform background;

    /// <summary>
    /// The text is wrapped in a class so that removal finds the exact entry by reference. Two
    /// messages with the same text still disappear on their own timers.
    /// </summary>
    private class MessageItem
    {
        public string text = string.Empty;

        public MessageItem(string text_)
        {
            text = text_;
        }
    }

    /// <summary>
    /// Oldest first: new lines go to the end, and the text list is rebuilt in this order.
    /// </summary>
    private List<MessageItem> messageItems = new List<MessageItem>();

    /// <summary>
    /// The message is shown as given, without colour tags, and lasts delaySec whole seconds.
    /// </summary>
    public void showChatMessage(string message, int delaySec)
    {
        MessageItem messageItem = new MessageItem(message);
        messageItems.Add(messageItem);
        
        showText();

        if (messageItem != null)
            StartCoroutine(removeMessage(delaySec, messageItem));
    }

    public void showMessageOnEnterUser(string nickname, string playerColor)
    {
        string str = "[" + playerColor + "]" + nickname + "[-] " + Localization.Get("joined-the-game");

        MessageItem messageItem = new MessageItem(str);
        messageItems.Add(messageItem);

        showText();

        if (messageItem != null)
            StartCoroutine(removeMessage(3, messageItem));
    }

    public void showMessageOnFlag(string message, string color)
    {
        string str = "[" + color + "]" + message + "[-]";

        MessageItem messageItem = new MessageItem(str);
        messageItems.Add(messageItem);

        showText();

        if (messageItem != null)
            StartCoroutine(removeMessage(3, messageItem));
    }
    public void showMessageOnLeftUser(string nickname, string playerColor)
    {
        string str = "[" + playerColor + "]" + nickname + "[-] " + Localization.Get("left-the-game");

        MessageItem messageItem = new MessageItem(str);
        messageItems.Add(messageItem);

        showText();

        if (messageItem != null)
            StartCoroutine(removeMessage(3, messageItem));
    }

    public void showMessageOnFrag(string killer, string playerColorKiller, string killed, string playerColorKilled)
    {
        // Builds the coloured killer name, then the localized "killed" word, then the coloured
        // victim name.
        string str = "[" + playerColorKiller + "]" + killer + "[-] " + Localization.Get("killed") + " [" + playerColorKilled + "]" + killed + "[-]";

        MessageItem messageItem = new MessageItem(str);
        messageItems.Add(messageItem);

        showText();

        if (messageItem != null)
            StartCoroutine(removeMessage(3, messageItem));
    }

    public void showMessagePlayerCheckedTeam(string nickname, bool myTeam)
    {
        string str;

        // The team colour is fixed here rather than passed in: one tag for your own team, another
        // for the enemy team.
        if (myTeam)
        { 
            str = "[0064ff]" + nickname + "[-] " + Localization.Get("joined-your-team");
        }
        else
        { 
            str = "[ff0000]" + nickname + "[-] " + Localization.Get("joined-enemy-team");
        }
            

        MessageItem messageItem = new MessageItem(str);
        messageItems.Add(messageItem);

        showText();

        if (messageItem != null)
            StartCoroutine(removeMessage(3, messageItem));
    }

    /// <summary>
    /// Rebuilds from scratch on every change, so the text list mirrors messageItems in content and
    /// order.
    /// </summary>
    private void showText()
    {
        TextList.Clear();

        foreach(MessageItem messageItem in messageItems)
        {
            TextList.Add(messageItem.text);
        }

        // Copies the label text into lblTemp, and shows the background sprite only while that text
        // is non-empty.
        lblTemp.text = textLabel.text;
        //Update widget size
        if (lblTemp != null)
            background.GetComponent<UISprite>().enabled = !string.IsNullOrEmpty(lblTemp.text);
    }

    /// <summary>
    /// Waits delaySec seconds of scaled game time, then removes this exact item and redraws. If the
    /// GameObject is deactivated first, the coroutine stops and the item stays in the list.
    /// </summary>
    private IEnumerator removeMessage(int delaySec, MessageItem mesItem)
    {
        yield return new WaitForSeconds(delaySec);
        messageItems.Remove(mesItem);
        showText();
    }
}
