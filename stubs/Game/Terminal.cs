// Stand-in for the game's ship terminal (Lethal Company's Terminal and TerminalNode), with only the
// members this mod uses. ParsePlayerSentence reads the words typed last, the textAdded characters
// at the end of screenText, and returns the node the host put under that word in Words (null when
// none, as the game gives nothing for a word it does not know). Type and LoadNewNode let the host
// play a player at the keyboard.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A page the terminal shows.</summary>
public class TerminalNode : ScriptableObject
{
    public string displayText = "";
    /// <summary>True when the page replaces the screen; false when it is added below.</summary>
    public bool clearPreviousText;
}

public class Terminal : Unity.Netcode.NetworkBehaviour
{
    /// <summary>The terminal's screen, with what was typed at its end.</summary>
    public TMPro.TMP_InputField screenText;
    /// <summary>How many characters at the end of screenText the player typed.</summary>
    public int textAdded;
    public TerminalNode currentNode;

    /// <summary>The pages the terminal knows, by the word that opens them (lower case).</summary>
    public readonly Dictionary<string, TerminalNode> Words = new();
    /// <summary>The last sentence parsed, trimmed and in lower case.</summary>
    public string lastSentence = "";

    /// <summary>The page for what the player typed; null when the word is unknown.</summary>
    public TerminalNode ParsePlayerSentence()
    {
        var screen = screenText?.text ?? "";
        var typed = Math.Max(0, Math.Min(textAdded, screen.Length));
        lastSentence = screen.Substring(screen.Length - typed).Trim().ToLowerInvariant();
        var word = lastSentence.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return word.Length > 0 && Words.TryGetValue(word[0], out var node) ? node : null;
    }

    /// <summary>Shows a page: it replaces the screen, or is added to it.</summary>
    public void LoadNewNode(TerminalNode node)
    {
        if (node == null) return;
        currentNode = node;
        if (screenText == null) return;
        screenText.text = node.clearPreviousText ? node.displayText : screenText.text + node.displayText;
        textAdded = 0;
    }

    /// <summary>Types a sentence and presses enter: parses it and shows the page it opens, if any.</summary>
    public TerminalNode Type(string sentence)
    {
        if (screenText == null) return null;
        screenText.text += sentence ?? "";
        textAdded = (sentence ?? "").Length;
        var node = ParsePlayerSentence();
        LoadNewNode(node);
        return node;
    }
}
