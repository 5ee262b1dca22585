/*
 * Abstract base for the game's UI, registered as a static instance in Awake. On Start it loads a
 * text layout named after the concrete class from Resources/UI, creates a parser of the type named
 * in parserType by reflection, parses the layout, then calls UIParsed. Every frame it calls
 * OnUpdate. Input comes from overridable joystick and action-button methods, and the element
 * setters go through the parser, so they need Start to have run.
 */
using System;
using UnityEngine;

public abstract class UIBase : MonoBehaviour {
	public static UIBase instance;

	public string parserType = "EpicUIParser";
	public UIParser parser;
	public bool uiParsed;

	private bool _acceptInput = true;

	public virtual bool acceptInput {
		get {
			return _acceptInput;
		}
		set {
			_acceptInput = value;
		}
	}

	public virtual bool anyKey {
		get {
			return Input.anyKey;
		}
	}

	protected void Awake () {
		instance = this;
	}

	protected void Start () {
		OnStart ();
	}

	protected void Update () {
		OnUpdate ();
	}

	protected void OnDestroy () {
		// Clears the static reference only if another UI hasn't replaced it.
		if (instance == this) {
			instance = null;
		}
	}

	protected virtual void OnStart () {
		TextAsset layout = (TextAsset)Resources.Load ("UI/" + GetType ().Name, typeof(TextAsset));
		// Type.GetType needs a name it can resolve, usually a type in this assembly. An unknown
		// name gives null, and CreateInstance then throws.
		parser = (UIParser)Activator.CreateInstance (Type.GetType (parserType));
		parser.Parse (layout.text);
		uiParsed = true;
		UIParsed ();
	}

	protected abstract void OnUpdate ();

	protected virtual void UIParsed () {
	}

	protected virtual Vector2 OnGetJoystick () {
		return new Vector2 (Input.GetAxis ("Horizontal"), Input.GetAxis ("Vertical"));
	}

	protected virtual bool OnGetActionButton () {
		return Input.GetButton ("Fire1");
	}

	public Vector2 GetJoystick () {
		return OnGetJoystick ();
	}

	public bool GetActionButton () {
		return OnGetActionButton ();
	}

	public void SetControlsEnabled (bool enabled) {
		acceptInput = enabled;
	}

	public static void Destroy () {
		if (instance != null) {
			// A call with one argument resolves to Unity's Object.Destroy, not to this method.
			Destroy (instance.gameObject);
		}
	}

	public void SetVisible (string group, bool visible) {
		parser.SetVisible (group, visible);
	}

	public void PositionGroup (string group, Vector2 position) {
		parser.PositionGroup (group, position);
	}

	public void ShowFloater (string message, Entity entity, string floaterName) {
		// Projects the entity's world position to screen pixels and drops the depth.
		ShowFloater (message, (Vector2)Camera.main.WorldToScreenPoint (entity.transform.position), floaterName);
	}

	public abstract void ShowFloater (string message, Vector2 position, string floaterName);

	public abstract void ShowAchievement (string text, string icon, string points);

	public abstract void ShowAchievementsUI ();

	public abstract void UpdatePlayerHitpoints ();

	public abstract void SetTarget (GameCharacter target);

	public virtual void SetText (string textId, string text) {
		parser.GetElement<UITextInstance> (textId).text = text;
	}

	public virtual void SetProgressBar (string barId, float progress) {
		parser.GetElement<UIProgressBar> (barId).value = progress;
	}

	public virtual void SetImage (string spriteId, string image) {
		parser.GetElement<UISprite> (spriteId).setSpriteImage (image);
	}
}
