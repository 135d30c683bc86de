// Stand-in for the Unity engine's TextMesh Pro package (TMPro: TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_InputField): plain, no rendering.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro;

public enum TextAlignmentOptions
{
    TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
    BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
}
[Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

public abstract class TMP_Text : MaskableGraphic
{
    /// <summary>
    /// Any run shaped like a tag is stripped by this pattern, while TextMesh Pro removes only the
    /// tags it recognizes and shows unknown ones as plain text.
    /// </summary>
    static readonly Regex Tags = new Regex(@"</?[a-zA-Z#][^<>]*>");
    string _text = "";
    public string text { get => _text; set => _text = value ?? ""; }
    public float fontSize { get; set; } = 36f;
    public FontStyles fontStyle { get; set; }
    public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
    public bool richText { get; set; } = true;
    /// <summary>The text as it shows: rich-text tags removed when richText is on.</summary>
    public string GetParsedText() => richText ? Tags.Replace(_text, "") : _text;
}

public class TextMeshProUGUI : TMP_Text { }

/// <summary>World-space text; its MeshRenderer carries the sorting settings.</summary>
[RequireComponent(typeof(MeshRenderer))]
public class TextMeshPro : TMP_Text
{
    public MeshRenderer renderer => GetComponent<MeshRenderer>();
    public int sortingLayerID { get => renderer.sortingLayerID; set => renderer.sortingLayerID = value; }
    public int sortingOrder { get => renderer.sortingOrder; set => renderer.sortingOrder = value; }
}

/// <summary>
/// Focus belongs to the player (type/submit/click, ActivateInputField); losing it raises onEndEdit. As in TMP the text
/// component shows the (masked) text and the placeholder is enabled while the text is empty.
/// </summary>
public class TMP_InputField : Selectable
{
    public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
    [Serializable] public class SubmitEvent : UnityEvent<string> { }
    [Serializable] public class OnChangeEvent : UnityEvent<string> { }

    string _text = "";
    TMP_Text _textComponent;
    Graphic _placeholder;
    ContentType _contentType;
    public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
    public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
    public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

    /// <summary>Setting it raises onValueChanged when it changes.</summary>
    public string text
    {
        get => _text;
        set
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (value == _text) return;
            _text = value;
            UpdateLabel();
            onValueChanged.Invoke(_text);
        }
    }
    public TMP_Text textComponent { get => _textComponent; set { _textComponent = value; UpdateLabel(); } }
    public Graphic placeholder { get => _placeholder; set { _placeholder = value; UpdateLabel(); } }
    public ContentType contentType { get => _contentType; set { _contentType = value; UpdateLabel(); } }
    public int characterLimit { get; set; }
    public bool readOnly { get; set; }
    public bool isFocused => Player.Focused == (object)this && isActiveAndEnabled;
    internal string Shown => _contentType == ContentType.Password || _contentType == ContentType.Pin ? new string('*', _text.Length) : _text;

    void UpdateLabel()
    {
        if (_textComponent != null) _textComponent.text = Shown;
        if (_placeholder != null) _placeholder.enabled = _text.Length == 0;
    }

    public void ActivateInputField() { if (IsActive() && IsInteractable()) Player.Focus(this); }
    public void DeactivateInputField()
    {
        if (Player.Focused != (object)this) return;
        Player.Focused = null;
        onEndEdit.Invoke(_text);
    }
    public override void Select() => ActivateInputField();
    void OnEnable() => UpdateLabel();
    void OnDisable() => DeactivateInputField();
}
