/*
 * Holds a status line for a person: its text, its colour and optional buttons, each paired with a
 * click action. The one-argument constructor uses the UI's neutral status colour, and both
 * constructors leave buttons null.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public struct PersonStatus {
    public string text;
    public Color color;
    public PersonStatusButton[] buttons;

    public PersonStatus(string text)
        : this(text, ScriptableSingleton<UIAssetManager>.Instance.colorStatusNeutral) {
    }

    public PersonStatus(string text, Color color) {
        this.text = text;
        this.color = color;
        this.buttons = null;
    }
}

public struct PersonStatusButton {
    public Button gameObject;
    public UnityAction action;

    public PersonStatusButton(Button gameObject, UnityAction action) {
        this.gameObject = gameObject;
        this.action = action;
    }
}
