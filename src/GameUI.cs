/*
 * Runs the in-game HUD and every menu screen on top of UIBase. It turns the on-screen stick, a
 * game controller and the keyboard into the movement vector and action button the base class asks
 * for. It also draws hearts, gold, the boss bar, the journey meter, floating text and achievement
 * popups. The pause, upgrade, world map, death, ending, trial and notification screens run as
 * coroutines. They coordinate through shared flags such as paused, animatingMenu and the open-menu
 * flags that menusOpen combines. OnUpdate polls those flags each frame to route controller
 * navigation, start queued achievement popups and restart the game when the player object is gone.
 * Button presses are dispatched by element name in ActivateButton, and parser elements are only
 * usable after UIParsed has run.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class GameUI : UIBase {
	/// <summary>
	/// Values for currentMenu, set by ShowDeath and ShowGameEnding. OnUpdate uses them to pick the
	/// back-button action and the button list for controller navigation. ShowTrialEnd and OnUpdate
	/// use the literal 3, which equals TRIAL_UPSELL.
	/// </summary>
	private const int DEATH_MENU = 1;
	private const int ENDING_MENU = 2;
	private const int TRIAL_UPSELL = 3;

	public float heartFlashTime = .2f;
	public int maxHearts = 16;
	public AudioClip upgradeSound;
	public AudioClip buttonSound;

	/// <summary>
	/// Filled from the Horizontal and Vertical input axes on every unpaused OnUpdate. OnGetJoystick
	/// returns it only when the on-screen stick gives nothing.
	/// </summary>
	private Vector2 joystick;
	private EpicGhostJoystick uiJoystic;
	private bool paused;
	/// <summary>
	/// Reset in OnStart and NextLevel, and advanced by scaled delta time on every unpaused frame.
	/// </summary>
	private float timeSinceLevelStart;
	/// <summary>
	/// These two accumulate time and frame count for the FPS readout, which resets both once a
	/// second. frames also holds back the first HUD fade-in until more than 10 frames have passed.
	/// </summary>
	private float lastFPSUpdate;
	private int frames;
	/// <summary>
	/// hearts and heartContainers are parallel arrays built by CreateHeartSprites, with one slot
	/// per two hitpoints rounded up. Each entry in hearts sits on the container at the same index.
	/// </summary>
	private UISprite[] hearts;
	private UISprite[] heartContainers;
	private GameCharacter _player;
	private int totalHearts;
	/// <summary>
	/// Hitpoints last passed to DrawHearts from OnUpdate, so the hearts are redrawn only when the
	/// value changes.
	/// </summary>
	private int lastHp;
	private bool logoVisible;
	/// <summary>
	/// Turns true once the player has started and the King reports controllable, and false again
	/// when the player is gone. It gates acceptInput, heart drawing and the first HUD fade-in.
	/// </summary>
	private bool controllable;
	private UIProgressBar uiBossBar;
	/// <summary>
	/// Captured in UIParsed, so HideBossBar can put the bar back after PopBossBar tweens have moved
	/// it.
	/// </summary>
	private Vector3 bossBarOriginalPosition;
	private float textFadeTime = .125f;

	/// <summary>
	/// startShown is true while the difficulty/start screen is displayed. startConfirmed turns true
	/// when a mode button is chosen there, and anyKey reports it in place of raw input.
	/// </summary>
	private bool startConfirmed;
	private bool startShown;
	/// <summary>
	/// Screen width at the last full layout refresh. OnUpdate compares it with the current width to
	/// detect a resize.
	/// </summary>
	private int lastWidth;
	private bool isBuildIndicatorVisible;
	/// <summary>
	/// True while the credits or help screen has replaced the pause or upgrade menu. The back
	/// handlers and the controller navigation check it.
	/// </summary>
	private bool subMenuVisible;

	private bool _acceptInput;

	/// <summary>
	/// The getter also requires the player to be controllable and no overlay animation to be
	/// running. The setter stores only the raw flag, which OnGetJoystick and OnGetActionButton read
	/// directly.
	/// </summary>
	public override bool acceptInput {
		get {
			return _acceptInput && controllable && !Overlay.animating;
		}
		set {
			_acceptInput = value;
		}
	}

	public bool controlsEnabled {
		get {
			return _acceptInput;
		}
	}

	private bool _acceptButtons;
	
	/// <summary>
	/// Returns false during overlay animations even when the stored flag is set. ActivateButton
	/// reads the stored flag, not this property.
	/// </summary>
	public bool acceptButtons {
		get {
			return _acceptButtons && !Overlay.animating;	
		}
		set {
			Debug.Log ("Accept buttons: " + value);
			_acceptButtons = value;
		}
	}

	/// <summary>
	/// While the start screen is up, only a confirmed mode choice counts as a key press. Otherwise
	/// any controller button counts, unless an overlay is animating.
	/// </summary>
	public override bool anyKey {
		get {
			if (startShown) {
				return startConfirmed;
			} else {
				return !Overlay.animating && Controller.player.GetAnyButton ();
			}
		}
	}
	
	/// <summary>
	/// Fetched from GameData on first use and fetched again whenever the cached value is null.
	/// </summary>
	private GameCharacter player {
		get {
			if (_player == null) {
				_player = GameData.instance.GetPlayer ();
			}
			return _player;
		}
	}

	UISprite coinSprite;
	UITextInstance coinText;
	public Color heartFlashColor;

	/// <summary>
	/// Values whose magnitude is above 0.1 are scaled by 10 and clamped to [-1, 1]. Smaller values
	/// pass through. For example, 0.05 stays 0.05, 0.15 becomes 1, and -0.12 becomes -1.
	/// </summary>
	private float Multiply (float value)
	{
		if (Mathf.Abs (value) > 0.1f) {
			value = Mathf.Clamp (value * 10, -1, 1);
		}
		return value;
	}

	/// <summary>
	/// Lets OnUpdate hide the fps label only once after the FPS display is switched off.
	/// </summary>
	bool wasFPShidden = false;
	UITextInstance goldStashText;
	Vector3 goldMeterPosition;

	public bool autofire;

	public static bool tapToMove {
		get {
			return EpicSettings.tapToMove;
		}
	}
		
	#region Pause and Help Controls

	/// <summary>
	/// Called from OnUpdate whenever the connected state flips. On iPhone the screen is kept awake
	/// while a controller is attached and returns to the system timeout otherwise. The virtual
	/// controller is enabled only when no physical one is present.
	/// </summary>
	void OnControllerConnected (bool connected) {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			Screen.sleepTimeout = connected ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
		}

		uiJoystic.SetVisible(EpicSettings.showJoystick);
		Controller.player.SetVirtualController (! connected);

		// Only on the top level of the pause menu: the floating-controls option is hidden while a
		// controller is connected and shown again when it is removed.
		if (paused && !subMenuVisible && !confirmationVisible) {
			parser.GetElement<UITextInstance> ("floating_label").hidden = connected;
			parser.GetElement<UIStateButton> ("floating_select").hidden = connected;
		}

		if (connected) {
			// An open confirmation gets its A/B glyphs here, because glyph sprites are created
			// only while a controller is connected.
			if (confirmationVisible) {
				SetupControllerButtonSprite ("MenuGUI", parser.GetElement<UIButton> ("confirmation_ok"), "a");
				SetupControllerButtonSprite ("MenuGUI", parser.GetElement<UIButton> ("confirmation_cancel"), "b");
			}
			ShowControllerButtonSprites ();
		} else {
			HideControllerButtonSprites ();

		}
	}

	/// <summary>
	/// Casts a ray from the main camera through the screen point onto the y = 0 plane. The hit x
	/// and z are rounded to whole units, so a hit at (2.4, 0, -1.6) returns (2, 0, -2).
	/// </summary>
	public Vector3 GetMousePosition (Vector3 position) {
		Plane plane = new Plane(Vector3.up, new Vector3(0, 0, 0));
		Vector3 p = mainCamera.camera.ScreenToViewportPoint(position);

		Ray ray = mainCamera.camera.ViewportPointToRay(new Vector3(p.x, p.y, 0.0f));
		
		float distance;
		plane.Raycast(ray, out distance);
		
		Vector3 clickPosition = ray.GetPoint(distance);
		float x = Mathf.Round(clickPosition.x);
		float z = Mathf.Round(clickPosition.z);
		clickPosition = new Vector3(x, 0, z);
		return clickPosition;
	}

	/// <summary>
	/// Priority order: nothing while raw input is off, then the tap-to-move vector normalized to
	/// length 1, then the on-screen stick, then the keyboard axes.
	/// </summary>
	protected override Vector2 OnGetJoystick ()
	{
		if (!_acceptInput) return Vector2.zero;
		
		if (tapToMove && uiJoystic != null && uiJoystic.moveVector != Vector2.zero) {
			return uiJoystic.moveVector.normalized;
		}
		if (uiJoystic != null && uiJoystic.joystickPosition != Vector2.zero) {
			Vector2 jp = uiJoystic.joystickPosition;
			// Stick offsets with squared length above 0.01 are multiplied by 10 and capped at
			// length 1. For example, (0.2, 0) becomes (2, 0) and is then normalized to (1, 0).
			// (0.08, 0.08) has squared length 0.0128 and becomes (0.8, 0.8), which is normalized
			// to about (0.707, 0.707). (0.05, 0.05) is returned unchanged.
			if (jp.sqrMagnitude > 0.01f) {	
				jp *= 10f;
				if (jp.sqrMagnitude > 1) {
					jp = jp.normalized;
				}
			}
			return jp;
		}
		return joystick;
	}

	/// <summary>
	/// Both raw input flags are set before base.OnStart runs. The Ingame atlas stays hidden until
	/// OnUpdate fades it in.
	/// </summary>
	protected override void OnStart ()
	{
		this._acceptInput = true;
		this._acceptButtons = true;
		base.OnStart ();
		timeSinceLevelStart = 0f;
		lastWidth = Screen.width;
		UIToolkit.instances["Ingame"].renderer.enabled = false;
		mainCamera = Camera.main.transform;

		Debug.Log ("Controllers connected: " + AppleControllerPlugin.GetControllers ());
		
		// A continued game, or the debug skip, goes straight to the main camera. A new game
		// renders through the menu camera, using the main camera's rendering path, and shows the
		// logo until FadeCamera hands over.
		if (!EpicData.epicInstance.newGame || EpicDebugger.skipStartStuff) {
			menuCamera.gameObject.SetActive (false);
			Camera.main.gameObject.SetActive (true);
		} else {

			menuCamera.camera.renderingPath = Camera.main.renderingPath;
			Camera.main.enabled = false;
			logoVisible = true;
		}

		// Builds the floater table from floaterData, baking curves on low-end devices before
		// ShowFloater can look them up.
		SetupFloaterDictionary ();
	}

	/// <summary>
	/// Multiplies each object's authored scale by the start and end factors. With start 1 and end
	/// 0.5, every member shrinks to half its original size, whatever its current scale.
	/// </summary>
	protected void ScaleGroup (string group, float duration, float start, float end, Func<float, float> ease) {
		foreach (UIObject obj in parser.GetGroup<UIObject>(group)) {
			obj.scaleFromTo(duration, start * obj.originalScale, end * obj.originalScale, ease);
		}
	}

	protected void FadeGroup (string group, float duration, float start, float end, Func<float, float> ease) {
		foreach (UIObject obj in parser.GetGroup<UIObject>(group)) {
			obj.alphaFromTo(duration, start, end, ease);
		}
	}

	/// <summary>
	/// Subtracts the offsets from each object's current position, so the tween runs from position -
	/// start to position - end.
	/// </summary>
	protected void PopGroup (string groupName, float duration, Vector3 start, Vector3 end, Func<float, float> ease) {
		foreach (UIObject obj in parser.GetGroup<UIObject>(groupName)) {
			Vector3 s = obj.position - start;
			Vector3 e = obj.position - end;
			obj.positionFromTo(duration, s, e, ease);
		}
	}

	/// <summary>
	/// The visibility flag makes repeated calls fade only once.
	/// </summary>
	public void HideBuildIndicator() {
		if (isBuildIndicatorVisible) {
			FadeGroup("build_indicator", textFadeTime, 1f, 0f, Easing.Linear.easeIn);

			isBuildIndicatorVisible = false;
		}
	}
	/// <summary>
	/// Waits the same 0.5 s as the scale tween before hiding the group, so the shrink can finish.
	/// </summary>
	private IEnumerator ScaleOut(string group) {
		ScaleGroup(group, .5f, 1f, .5f, Easing.Elastic.easeIn);
		yield return new WaitForSeconds(.5f);
		SetVisible(group, false);
	}

	/// <summary>
	/// The screen y is shifted down by the screen height because UI positions here run negative
	/// downwards. The same conversion appears in RepositionObject and UpdateMarker.
	/// </summary>
	public void HideBuildIndicator(Transform t) {
		if (isBuildIndicatorVisible) {
			FadeGroup("build_indicator", textFadeTime, 1f, 0f, Easing.Linear.easeIn);
			isBuildIndicatorVisible = false;

			Vector2 screenPosition = mainCamera.camera.WorldToScreenPoint(t.position);
			screenPosition.y -= Screen.height;

			PositionGroup("build_indicator", screenPosition);

		}
	}

	public void TremblePriceText () {
		this.StartCoroutine(TrembleElement("price_text"));
	}

	/// <summary>
	/// Grows the element to 1.5 times its original scale over 0.3 s. After 1.05 s it snaps back to
	/// the scale it had when called. A missing element does nothing.
	/// </summary>
	IEnumerator TrembleElement(string name) {
		UIObject element = parser.GetElement<UIObject> (name);
		if (element != null) {
			Vector3 originalScale = element.originalScale;
			element.scaleTo (.3f, element.originalScale * 1.5f, Easing.Elastic.easeIn);
			yield return new WaitForSeconds (.3f + .75f);
			element.scale = originalScale;
		}
	}

	/// <summary>
	/// Returns early while any menu is open, or when t is already the tracked object, so repeated
	/// calls for the same target do nothing. The crate_name element and its layout offset are
	/// cached on first use. Setting currentlyActiveRepositionable makes OnUpdate keep the label
	/// over t every frame.
	/// </summary>
	public void ShowBuildIndicatorOn (Transform t, int price, string text, bool confirmation) {
		if (menusOpen || currentlyActiveRepositionable == t) {
			return;
		}
		SetVisible("build_indicator", true);

		if (crateName == null) {
			crateName = parser.GetElement<UITextInstance>("crate_name");
			crateNamePosition = parser.GetPosition("crate_name");
		}
		crateName.text = text;

		RepositionObject(t);
		currentlyActiveRepositionable = t;

	}

	/// <summary>
	/// A short elastic punch from 1.2 times size back to 1 over 0.125 s.
	/// </summary>
	void Blop (UISprite sprite) {
		sprite.scaleFromTo(0.125f, Vector3.one * 1.2f, Vector3.one, Easing.Elastic.easeOut);
	}

	Dictionary<string, int> trackProgress {
		get { return UpgradeData.instance.trackProgress; }
	}

	int trackLength {
		get {
			return UpgradeData.instance.trackLength;
		}
	}
	
	int largeIconInterval {
		get {
			return UpgradeData.instance.largeIconInterval;
		}
	}
	
	private string[] tracks {
		get {
			return UpgradeData.tracks;
		}
	}

	/// <summary>
	/// Gaps between track icons in layout units. CreateUpgradeTrack multiplies them by
	/// UI.instance.scale, and negative values make icons overlap.
	/// </summary>
	public float upgradeTrackSpacingSmall = -5;
	public float upgradeTrackSpacingLarge = -10;
	public float upgradeTrackStartSpacing = 5;

	/// <summary>
	/// Per gear, trackSprites holds one sprite per step and overSprites holds the tier overlays
	/// drawn on large icons. Both are filled by CreateUpgradeTrack and hidden or shown together.
	/// </summary>
	Dictionary<string, UISprite[]> trackSprites;
	Dictionary<string, UISprite[]> overSprites;

	/// <summary>
	/// Lays out trackLength icons left to right after the gear's upgrade_start element. Every
	/// largeIconInterval-th step (counting from 1) is a large icon with a tier overlay, and the
	/// rest are mini icons. Each gear can be added only once, since Dictionary.Add rejects a
	/// repeat, so ShowUpgradeMenu calls this only before trackSprites exists.
	/// </summary>
	void CreateUpgradeTrack (string gear) {
		UISprite start = parser.GetElement<UISprite>("upgrade_start_" + gear);
		UISprite lastSprite = start;

		if (trackSprites == null) {
			trackSprites = new Dictionary<string, UISprite[]>();
		}

		if (overSprites == null) {
			overSprites = new Dictionary<string, UISprite[]>();
		} 

		trackSprites.Add (gear, new UISprite[trackLength]);
		// Three overlay slots per gear, so a track can hold at most three large icons, or three
		// times largeIconInterval steps.
		overSprites.Add(gear, new UISprite[3]);

		int overSpriteIndex = 0;
		for (int i = 0; i < trackLength; ++i) {
			string itemName;
			string overSprite = null;
			float spacing = upgradeTrackSpacingSmall;
			// With largeIconInterval 5, step i = 4 is large with overlay T2 and i = 9 gets T3.
			// Step i = 5 stays small but uses the large gap because it follows a large icon. Step
			// 0 uses the start spacing.
			if ((i + 1) % largeIconInterval == 0) {
				itemName = "ui_upgrade_item_X_normal.png";
				spacing = upgradeTrackSpacingLarge;

				if ((i + 1) / largeIconInterval > 0) {
					overSprite = "ui_gear_" + gear + "_T" + ((i + 1) / largeIconInterval + 1);
				}
			} else {
				itemName = "ui_upgrade_mini_X_normal.png";
			}

			if (i % largeIconInterval == 0) {
				spacing = upgradeTrackSpacingLarge;
			}
			if (i == 0) {
				spacing = upgradeTrackStartSpacing;
			}

			UISprite sprite = CreateSprite("MenuGUI", itemName, 0);
			Vector3 position = lastSprite.position;
			// Each icon starts at the previous icon's right edge plus the scaled gap. The y shift
			// lines up vertical centres: after a 40-high icon, a 20-high one moves 10 units lower.
			position.x += lastSprite.width + spacing * UI.instance.scale;
			position.y -= lastSprite.height / 2f - sprite.height / 2f;
			sprite.position = position;
			if (overSprite != null) {
				overSprites [gear] [overSpriteIndex++] = CreateSpriteOn ("MenuGUI", sprite, overSprite, -1);
			}

			trackSprites[gear][i] = sprite;
			lastSprite = sprite;
		}
		// Sprites were added out of depth order, so the atlas is re-sorted once after the whole
		// track exists.
		UIToolkit.instances["MenuGUI"].sort();
	}

	/// <summary>
	/// The data change comes first, then the track images, gold label and button states are redrawn
	/// from UpgradeData.
	/// </summary>
	void DecreaseTrack (string gear) {
		UpgradeData.instance.DecreaseTrack (gear);
		UpdateTrack(gear);
		UpdateUpgradeUIGold();
		UpdateTrackButtons();
	}

	/// <summary>
	/// IncreaseTrack returns the name of anything the step unlocked, or null. The floater appears
	/// over the icon of the step just reached, which is index level - 1 because progress counts
	/// steps.
	/// </summary>
	void IncreaseTrack (string gear) {
		string unlocked = UpgradeData.instance.IncreaseTrack (gear);
		if (unlocked != null) {
			int level = trackProgress[gear];
			ShowFloater (unlocked, (Vector2)trackSprites[gear][level - 1].position, "upgrade");
			if (SoundManager.enabled) {
				audio.PlayOneShot(upgradeSound);
			}
		}
		
		UpdateTrack(gear);
		UpdateUpgradeUIGold();
		UpdateTrackButtons();
	}
	
	Dictionary<string, int[]> trackCosts {
		get {
			return UpgradeData.instance.trackCosts;
		}
	}
	
	/// <summary>
	/// The first progress icons get their image name swapped from "normal" to "upgraded", and later
	/// ones are swapped back, so undoing steps restores them.
	/// </summary>
	private void UpdateTrack (string gear) {
		int progress = 0;
		if (trackProgress.ContainsKey(gear)) {
			progress = trackProgress[gear];
		}
		for (int i = 0; i < trackSprites[gear].Length; i++) {
			UISprite sprite = trackSprites[gear][i];
			if (i < progress) {
				sprite.setSpriteImage(sprite.filename.Replace("normal", "upgraded"));
			} else {
				if (sprite.filename.Contains("upgraded")) {
					sprite.setSpriteImage(sprite.filename.Replace("upgraded", "normal"));
				}
			}
		}

		// Shows the cost of the next step, or MAX once progress reaches the length of the cost
		// array. For example, 12500 formats as "12,500".
		if (progress < trackCosts[gear].Length) {
			parser.GetElement<UITextInstance>("upgrade_cost_" + gear).text = trackCosts[gear][progress].ToString("#,###");
		} else {
			parser.GetElement<UITextInstance>("upgrade_cost_" + gear).text = "MAX";
		}

		UITextInstance upgradeText = parser.GetElement<UITextInstance>("upgrade_stat_" + gear);
		upgradeText.text = UpgradeData.instance.GetStat(gear);

	}
	
	/// <summary>
	/// Each track's plus button is enabled only if the next step is affordable, and its minus
	/// button only if a step can be taken back.
	/// </summary>
	private void UpdateTrackButtons () {
		foreach (string track in tracks) {
			if (!UpgradeData.instance.CanAffordNextIn (track)) {
				parser.GetElement<UIButton> ("upgrade_" + track).disabled = true;
			} else {
				parser.GetElement<UIButton> ("upgrade_" + track).disabled = false;
			}
			
			if (!UpgradeData.instance.CanDecrease (track)) {
				parser.GetElement<UIButton> ("degrade_" + track).disabled = true;
			} else {
				parser.GetElement<UIButton> ("degrade_" + track).disabled = false;
			}
		}
	}

	
	/// <summary>
	/// The "#,###,###" pattern renders 0 as an empty string, hence the explicit "0" branch.
	/// </summary>
	private void UpdateUpgradeUIGold() {
		float scale = UI.instance.scale;
		
		UITextInstance goldText = parser.GetElement<UITextInstance> ("upgrade_gold");
		int gold = UpgradeData.instance.currentGold;
		if (gold > 0) {
			goldText.text = gold.ToString("#,###,###");
		} else {
			goldText.text = "0";
		}
		
		UISprite coinCostTotal = parser.GetElement<UISprite> ("coin_cost_total");
		// Places the coin icon to the left of the gold text, which is positioned by its centre,
		// and raises it by half its own height plus one scale unit.
		coinCostTotal.position = goldText.position - new Vector3(goldText.width / 2 + coinCostTotal.width, -coinCostTotal.height / 2 - scale);
		
		// Accept stays disabled while the pending gold equals the player's stored Gold, which is
		// the case until something has been bought or refunded.
		parser.GetElement<UIButton> ("accept_upgrades").disabled = gold == player.GetStatAsInt("Gold");
	}

	float slowTimeElapsed;
	
	private void SetButtonActive (string name, bool active) {
		UIButton button = parser.GetElement<UIButton> (name);
		button.disabled = !active;
	}

	/// <summary>
	/// Ignored while a menu animation runs. The throne room data is saved at once while the close
	/// animation plays, and the direction arrow is shown on the right edge.
	/// </summary>
	public void CloseUpgradeMenu () {
		if (!animatingMenu) {
			StartCoroutine(CloseUpgradeMenuCo());
			ThroneRoomData.Save();
			((GameUI)UIBase.instance).ShowDirectionArrow(true, 1);
		}
	}

	/// <summary>
	/// Pass false to show the tracks again, as the return from help does.
	/// </summary>
	void HideUpgradeMenuTracks (bool hide = true) {
		foreach (UISprite[] sprites in overSprites.Values) {
			foreach (UISprite sprite in sprites) {
				sprite.hidden = hide;
			}
		}
		foreach (UISprite[] sprites in trackSprites.Values) {
			foreach (UISprite sprite in sprites) {
				sprite.hidden = hide;
			}
		}
	}
	
	/// <summary>
	/// animatingMenu stays set through the roughly 0.33 s Ingame fade (speed 3), so pause or reopen
	/// requests are refused until the HUD is back. Input and the HUD gold are restored only after
	/// the fade.
	/// </summary>
	IEnumerator CloseUpgradeMenuCo() {
		animatingMenu = true;
		HideUpgradeMenuTracks (true);

		SetVisible("build_indicator", true);

		SetVisible("upgrade_menu", false);
		SetPauseMenuBG(false);
		upgradeMenuOpen = false;
		HideControllerButtonSprites ();
		yield return StartCoroutine(FadeGUI("Ingame", false, 3));
		acceptInput = true;
		animatingMenu = false;
		UpdateGold();
		_acceptInput = true;
	}

	/// <summary>
	/// Filled by ShowAchievement. OnUpdate takes one entry at a time, and only when no popup is
	/// showing and no menu is open.
	/// </summary>
	DWStack<AchievementData> achievementQueue;

	bool showingAchievement = false;

	public AnimationCurve achievementPopupIn;
	public AnimationCurve achievementPopupOut;

	public GameObject achievementEffect;
	public Vector3 achievementEffectOffset;

	public float achievementTextWidth = 200f;
	/// <summary>
	/// The popup slides in and out in 1 / achievementPopUpSpeed seconds each. achievementHeight is
	/// a fraction of the screen height added above the popup's own height.
	/// </summary>
	public float achievementPopUpSpeed = 1f;
	public float achievementShowTime = 3f;
	public float achievementHeight = 0.01f;
	
	/// <summary>
	/// Only queues the achievement, or drops it when the debugger disables achievements. OnUpdate
	/// starts the actual popup later.
	/// </summary>
	public override void ShowAchievement (string text, string icon, string points)
	{
		if (EpicDebugger.debug && EpicDebugger.instance.disableAchievements) {
			return;
		}

		if (achievementQueue == null) {
			achievementQueue = new DWStack<AchievementData> ();
		} 
		achievementQueue.Push(new AchievementData(text, icon, points));
	}

	GameObject achievementEffectObject = null;
	
	/// <summary>
	/// Waits for all menus to close first. showingAchievement is set at once, so OnUpdate does not
	/// start a second popup meanwhile.
	/// </summary>
	IEnumerator FadeAchievement (string text, string icon, string points)
	{
		showingAchievement = true;
		while (menusOpen) {
			yield return null;
		}
		SetVisible ("achievement_popup", true);

		parser.GetElement<UISprite> ("achievement_icon").setSpriteImage (icon);
		// The wrap width is divided by the combined UI scales, which cancels the text scaling
		// applied to it.
		parser.GetElement<UITextInstance>("achievement_text").wrapWidth = achievementTextWidth / (UI.instance.scale * UI.instance.customScale);
		parser.GetElement<UITextInstance> ("achievement_text").text = text;
		parser.GetElement<UITextInstance> ("achievement_points").text = points;

		SoundManager.PlaySound(gameObject, "achievement", false, 0);
		
		UISprite achievementSprite = parser.GetElement<UISprite> ("achievement_popup_background");
		// The popup rests topY above the bottom edge and hides just below it. With screen height
		// 1000, achievementHeight 0.01 and a 100-high background, topY is 110, start is -890 and
		// end is -1000.
		float topY = Screen.height * achievementHeight + achievementSprite.height;
		float start = -Screen.height + topY;
		float end = -Screen.height;


		// The particle effect is created on the first popup and then reused by reactivating it and
		// replaying its particle system.
		if (achievementEffectObject == null) {
			achievementEffectObject = (GameObject)Instantiate (achievementEffect);
		} else {
			achievementEffectObject.SetActive (true);
			achievementEffectObject.particleSystem.Play ();
		}

		float depth = achievementSprite.depth;
		float t = 0;

		while (t < 1) {
			// The slide-in freezes while a menu is open: t does not advance, so it resumes where
			// it stopped. The slide-out below has no such pause.
			if (!menusOpen) {
				achievementSprite.position = new Vector3 (Screen.width / 2 - achievementSprite.width / 2, end + (start - end) * achievementPopupIn.Evaluate (t), depth);
				achievementEffectObject.transform.position = achievementSprite.position + new Vector3(achievementSprite.width * achievementEffectOffset.x, achievementSprite.height * achievementEffectOffset.y, achievementEffectOffset.z);
				t += Time.deltaTime * achievementPopUpSpeed;
			}
			yield return null;
		}
		
		yield return new WaitForSeconds (achievementShowTime);
		t = 0;
		while (t < 1) {
			achievementSprite.position = new Vector3 (Screen.width / 2 - achievementSprite.width / 2, start + (end - start) * achievementPopupOut.Evaluate (t), depth);
			yield return null;
			t += Time.deltaTime * achievementPopUpSpeed;
		}
		achievementEffectObject.SetActive (false);
		showingAchievement = false;
	}



	/// <summary>
	/// Maps each on-screen button to the controller glyph drawn beside it. Glyphs are created once
	/// and later only hidden, shown or re-imaged.
	/// </summary>
	private Dictionary<UIButton, UISprite> controllerButtonSprites;

	/// <summary>
	/// Makes each glyph follow its button's hidden state and swaps "_normal" and "_disabled" in the
	/// glyph image name to match the button's disabled state. Does nothing when no controller is
	/// connected.
	/// </summary>
	private void UpdateControllerButtonStates () {
		if (controllerButtonSprites == null || !controllersConnected) {
			return;
		}
		var i = controllerButtonSprites.Keys.GetEnumerator();
		while (i.MoveNext()) {
			UIButton button = i.Current;
			UISprite sprite = controllerButtonSprites[button];
			sprite.hidden = button.hidden;

			if (button.disabled && !sprite.filename.Contains("disabled")) {
				sprite.setSpriteImage(sprite.filename.Replace("_normal", "_disabled"));
			}
			if (!button.disabled && !sprite.filename.Contains("normal")) {
				sprite.setSpriteImage(sprite.filename.Replace("_disabled", "_normal"));
			}
		}
	}

	public Vector2 controllerButtonSpriteOffset;
	/// <summary>
	/// Does nothing without a controller. A new glyph is drawn one depth in front of its button,
	/// offset by controllerButtonSpriteOffset as fractions of the button size. A button that
	/// already has a glyph just has it unhidden.
	/// </summary>
	private void SetupControllerButtonSprite (string gui, UIButton onButton, string button) {
		Debug.Log ("Setup controller button sprite: " + onButton.name);
		if (!controllersConnected) return;
		if (controllerButtonSprites == null) {
			controllerButtonSprites = new Dictionary<UIButton, UISprite>();
		}
		if (!controllerButtonSprites.ContainsKey(onButton)) {
			string stateSuffix = onButton.disabled ? "_disabled.png" : "_normal.png";
			UISprite sprite = CreateSprite(gui, "ui_controller_button_" + button + stateSuffix, onButton.depth - 1);
			sprite.centerize();
			sprite.position = onButton.position + new Vector3(onButton.width * controllerButtonSpriteOffset.x, onButton.height * controllerButtonSpriteOffset.y, -1);
			controllerButtonSprites.Add(onButton, sprite);
			UIToolkit.instances [gui].sort ();
		} else {
			controllerButtonSprites[onButton].hidden = false;
		}
	}

	/// <summary>
	/// Hides every glyph, both shoulder-trigger sprites and the selection highlight, without
	/// destroying them.
	/// </summary>
	private void HideControllerButtonSprites () {
		if (controllerButtonSprites != null) {
			var i = controllerButtonSprites.Values.GetEnumerator();
			while (i.MoveNext()) {
				UISprite sprite = i.Current;
				Debug.Log ("hiding " + sprite.name);
				sprite.hidden = true;
			}
		}
		if (leftShoulderSprite != null) {
			leftShoulderSprite.hidden = true;
			rightShoulderSprite.hidden = true;
		}
		if (controllerSelector != null) {
			controllerSelector.hidden = true;
		}
	}

	/// <summary>
	/// Glyphs reappear only for buttons that are themselves visible.
	/// </summary>
	private void ShowControllerButtonSprites () {
		if (controllerButtonSprites != null) {
			var i = controllerButtonSprites.Keys.GetEnumerator();
			while (i.MoveNext()) {
				UIButton button = i.Current;
				if (!button.hidden) {
					UISprite sprite = controllerButtonSprites[button];
					sprite.hidden = false;
				}
			}
		}
	}

	/// <summary>
	/// The highlight is created once at depth 2 and afterwards only unhidden. Nothing happens
	/// without a controller.
	/// </summary>
	private void SetupControllerSelector () {
		if (!controllersConnected) {
			return;
		}
		if (controllerSelector == null) {
			controllerSelector = CreateSprite("MenuGUI", "ui_button_highlight.png", 2);
		} else {
			controllerSelector.hidden = false;
		}
		
		UIToolkit.instances["MenuGUI"].sort();
	}
	
	private UISprite controllerSelector;
	private UISprite leftShoulderSprite;
	private UISprite rightShoulderSprite;
	public Vector2 shoulderButtonSpriteOffset;

	/// <summary>
	/// Adds A/B/Y glyphs for the upgrade screen and its help page, creates the shoulder-trigger
	/// hints on first use, and sizes the highlight as a bar across a whole track row.
	/// </summary>
	private void SetupUpgradeMenuControllerSprites() {
		if (!controllersConnected) {
			return;
		}

		SetupControllerButtonSprite("MenuGUI", parser.GetElement<UIButton>("accept_upgrades"), "a");
		SetupControllerButtonSprite("MenuGUI", parser.GetElement<UIButton>("close_upgrades"), "b");
		SetupControllerButtonSprite("MenuGUI", parser.GetElement<UIButton>("help"), "y");

		SetupControllerButtonSprite("MenuGUI", parser.GetElement<UIButton>("submenu_back_help"), "y");

		UISprite startSprite = parser.GetElement<UISprite> ("upgrade_start_" + tracks [selectedTrack]);

		if (leftShoulderSprite == null) {
			leftShoulderSprite = CreateSprite ("MenuGUI", "ui_controller_trigger_left.png", -5);
			rightShoulderSprite = CreateSprite ("MenuGUI", "ui_controller_trigger_right.png", -5);
		} else {
			leftShoulderSprite.hidden = false;
			rightShoulderSprite.hidden = false;
		}

		
		SetupControllerSelector ();

		float height = startSprite.height;
		UITextInstance enchantmentCost = parser.GetElement<UITextInstance>("upgrade_cost_sword");
		// The bar runs from the selected track's start sprite to the right edge of the sword cost
		// label. With the start at x 100, the label at x 400 and a label width of 60, the width is
		// 360.
		float width = enchantmentCost.position.x - startSprite.position.x + enchantmentCost.width;

		controllerSelector.setSize(width, height);

	}

	/// <summary>
	/// Raw input is cleared before the animation check, so movement stops even when the open
	/// request is refused. UpgradeData gets a fresh session from the current player, cast to King.
	/// </summary>
	public void ShowUpgradeMenu () {
		_acceptInput = false;
		if (animatingMenu) {
			return;
		}
		acceptInput = false;

		UpgradeData.instance.Start(player as King);
		UpdateUpgradeUIGold();
		SetVisible("build_indicator", false);

		// Tracks are built on the first open. Later opens refresh the images from current progress
		// and unhide the sprites that CloseUpgradeMenuCo hid.
		if (trackSprites == null) {
			foreach (string track in tracks) {
				CreateUpgradeTrack(track);
				UpdateTrack(track);
			}
		} else {
			foreach (string gear in tracks) {
				UpdateTrack (gear);
			}
			foreach (UISprite[] sprites in trackSprites.Values) {
				foreach (UISprite sprite in sprites) {
					sprite.hidden = false;
				}
			}
			foreach (UISprite[] sprites in overSprites.Values) {
				foreach (UISprite sprite in sprites) {
					sprite.hidden = false;
				}
			}
		}

		UpdateTrackButtons();
		// Nothing has changed yet in this session, so Accept starts disabled. ActivateButton
		// enables it when a plus button is pressed.
		parser.GetElement<UIButton> ("accept_upgrades").disabled = true;

		UIToolkit.instances["Ingame"].renderer.enabled = false;
		UIToolkit.instances["MenuGUI"].renderer.enabled = true;

		logo.SetActive(false);

		upgradeMenuOpen = true;	
		SetVisible("upgrade_menu", true);
		SetVisible("pause_menu", false);

		SetupUpgradeMenuControllerSprites();
		UpdateControllerButtonStates();

		SetPauseMenuBG(true);

		// With debugger controls on, AIUpgrades spends the gold automatically.
		if (EpicDebugger.instance.debugControls) {
			StartCoroutine (AIUpgrades ());
		}
	}

	/// <summary>
	/// Buys the next affordable upgrade every 10 seconds and redraws, then accepts the session and
	/// closes the menu once nothing more is affordable.
	/// </summary>
	private IEnumerator AIUpgrades() {
		while (UpgradeData.instance.CanAffordNewUpgradesWith ()) {
			UpgradeData.instance.PurchaseNextUpgrade();
			UpdateUpgradeUIGold ();
			foreach (string gear in UpgradeData.tracks) {
				UpdateTrack (gear);
			}
			yield return new WaitForSeconds(10);
		} 
		UpgradeData.instance.Accept (player as King);
		CloseUpgradeMenu ();
	}

	/// <summary>
	/// Hooks the button into ButtonPressed. If the atlas has a texture named like the button's with
	/// "normal" replaced by "disabled", that frame is used for the disabled look.
	/// </summary>
	private void SetupButton(string name, string atlas) {
		UIButton button = parser.GetElement<UIButton> (name);
		button.onTouchUpInside += new System.Action<UIButton>(ButtonPressed);
		
		string filename = button.filename.Replace("normal", "disabled");
		if (UIToolkit.instances[atlas].hasTexture(filename)) {
			button.disabledUVframe = UIToolkit.instances[atlas].textureInfoForFilename(filename).uvRect;
		}
	}

	/// <summary>
	/// Callback type for Confirm. ActivateButton invokes it only for confirmation_ok, and passes
	/// false.
	/// </summary>
	private delegate void Confirmed (bool death);

	public Vector2 logoPosition;

	GameObject logo;
	Confirmed confirmed;
	bool confirmationVisible = false;

	/// <summary>
	/// Swaps the pause menu for the confirmation dialog and stores the action to run on OK. Cancel
	/// just closes the dialog, through the "confirmation" branch in ActivateButton.
	/// </summary>
	private void Confirm (string text, Confirmed confirmed) {
		confirmationVisible = true;
		if (controllerSelector != null) {
			controllerSelector.hidden = true;
		}
		SetVisible ("pause_menu", false);
		SetVisible ("confirmation", true);
		parser.GetElement<UITextInstance> ("confirmation_text").text = text;
		SetupControllerButtonSprite ("MenuGUI", parser.GetElement<UIButton> ("confirmation_ok"), "a");
		SetupControllerButtonSprite ("MenuGUI", parser.GetElement<UIButton> ("confirmation_cancel"), "b");
		this.confirmed = confirmed;
	}

	/// <summary>
	/// Sampled values per curve, filled by BakeCurve and read by GetCurveValue.
	/// </summary>
	Dictionary<AnimationCurve, float[]> bakedCurves;
	private int bakedFrames = 30;

	/// <summary>
	/// Samples the curve at bakedFrames evenly spaced points, t = i / 29 for 30 frames. A curve can
	/// be baked only once, since Add rejects a duplicate key.
	/// </summary>
	private void BakeCurve  (AnimationCurve curve) {
		if (bakedCurves == null) {
			bakedCurves = new Dictionary<AnimationCurve, float[]>();
		}
		float[] values = new float[bakedFrames];
		for (int i = 0; i < bakedFrames; ++i) {
			values[i] = curve.Evaluate(i / (float)(bakedFrames - 1));
		}

		bakedCurves.Add (curve, values);
	}

	/// <summary>
	/// For a baked curve, t is capped at 1 and the two neighbouring samples are linearly
	/// interpolated. At t = 0.5 with 30 frames, 0.5 × 29 = 14.5, so samples 14 and 15 are mixed
	/// half and half. Unbaked curves are evaluated directly.
	/// </summary>
	public float GetCurveValue (AnimationCurve curve, float t) {
		if (bakedCurves != null && bakedCurves.ContainsKey(curve)) {
			if (t > 1) {
				t = 1;
			}
			int frameA = Mathf.FloorToInt(t * (bakedFrames - 1));
			int frameB = Mathf.CeilToInt(t * (bakedFrames - 1));
			float lerp = t * (bakedFrames - 1) - frameA;
			float[] values = bakedCurves[curve];
			return Mathf.Lerp (values[frameA], values[frameB], lerp);
		} else {
			return curve.Evaluate(t);
		}
	}

	/// <summary>
	/// Set by the close_notifications button or by tapping the notification image. ShowNotification
	/// polls it.
	/// </summary>
	private bool notificationsClosed = false;

	#endregion

	/// <summary>
	/// Runs once the layout has been parsed. It wires the joystick, hides every popup group, hooks
	/// up buttons and creates the floater text renderers, which must all exist before OnUpdate and
	/// the menus use them.
	/// </summary>
	protected override void UIParsed ()
	{
		base.UIParsed ();

		uiJoystic = parser.GetElement<EpicGhostJoystick>("joystick");
		if (uiJoystic != null) {
			uiJoystic.SetGhosts(parser.GetElement<UISprite> ("joystick_ghost"), parser.GetElement<UISprite> ("joystick_action_ghost"));
			uiJoystic.SetVisible(EpicSettings.showJoystick);
			// A continued game starts without the ghost hints on the stick.
			if (!EpicData.epicInstance.newGame) {
				uiJoystic.DisableGhosts();
			}
		}

		SetVisible ("build_indicator", false);		
		UIToolkit.instances["WorldMapGUI"].enabled = false;
		
		EpicSettings.Load(uiJoystic);

		SetVisible ("world_remake", false);
		SetVisible ("upgrade_menu", false);
		SetVisible ("confirmation", false);
		SetVisible ("world_map_gui", false);
		SetVisible ("achievement_popup", false);
		SetVisible ("ending", false);
		SetVisible ("credits", false);
		SetVisible ("help", false);
		SetVisible ("submenu_back_button", false);
		SetVisible ("death", false);
		SetVisible ("notification", false);
		SetVisible ("trial", false);



		
		ToggleJoystick ();
		UIButton sendRecording = parser.GetElement<UIButton> ("send_recording");
		sendRecording.hidden = true;
		sendRecording.onTouchUpInside += new Action<UIButton>(ButtonPressed);

		uiBossBar = parser.GetElement<UIProgressBar> ("bossbar");
		bossBarOriginalPosition = uiBossBar.position;
		
		SetVisible ("debug", false);
		HideBossBar ();
		
		// The logo quad is built only before the first adventure, when no level properties are
		// saved. Otherwise an empty GameObject stands in so the later logo.SetActive calls still
		// work.
		if (!CurrentGameData.instance.hasAdventured && !LevelProperties.Exists()) {
			logo = CreateUIQuaad (logoPosition, (Texture2D)Resources.Load ("GUI/logo-" + UI.instance.resolution), UI.instance.customScale, 0);
		} else {
			logo = new GameObject("Empty logo");
		}

			
		if (EpicDebugger.skipStartStuff || !EpicData.epicInstance.newGame) {
			logo.SetActive (false);
			SetVisible ("start", false);
		} 
		Debug.Log ("GameUI: Game Exists " + EpicSettings.gameExists);
		// The start screen can appear only in the throne room and only when no saved game exists.
		// Everywhere else it and the logo are hidden.
		if (ThroneRoom.instance != null) {
			startShown = !EpicSettings.gameExists;

			SetVisible ("start", !EpicSettings.gameExists);
		} else {
			startShown = false;
			SetVisible ("start", false);
			logo.SetActive (false);
		}
		
		parser.GetElement<UIButton> ("pause").onTouchUpInside += new System.Action<UIButton>(ButtonPressed);
		
		SetVisible ("pause_menu", false);

		coinSprite = parser.GetElement<UISprite> ("coin");
		coinText = parser.GetElement<UITextInstance> ("treasure");

		// Each state button's name up to its first underscore is the EpicSettings key it mirrors,
		// so "music_select" loads the "music" setting. Every state button in MenuGUI must
		// therefore have an underscore in its name.
		foreach (UIStateButton button in parser.GetAllFromAtlas<UIStateButton> ("MenuGUI")) {
			string setting = button.name.Substring (0, button.name.IndexOf ("_"));
			button.state = EpicSettings.GetState (setting);
		}

		// Every UIButton in these groups is routed to ButtonPressed and gets its disabled frame
		// through SetupButton.
		string[] groups = new string[] {"upgrade_menu", "pause_menu", "confirmation", "ending", "submenu_back_button", "start", "death", "help", "notification", "trial"};
		foreach (string group in groups) {
			foreach (UIObject obj in parser.GetGroup<UIObject>(group)) {
				if (obj is UIButton) {
					SetupButton (obj.name, "MenuGUI");
				}
			}
		}
		if (UnityEngine.Debug.isDebugBuild) {
			parser.GetElement<UIButton>("debug_button").onTouchUpInside += new System.Action<UIButton>(ButtonPressed);
		}

		// One text renderer for in-world combat floaters on the Ingame atlas and one for menu
		// floaters on MenuGUI, each created only once.
		if (combatFloaterText == null) {
			combatFloaterText = new UIText(UIToolkit.instances["Ingame"], "Londrina_96", "Londrina_96.png");
		}
		if (uiFloaterText == null) {
			uiFloaterText = new UIText(UIToolkit.instances["MenuGUI"], "Londrina_64", "Londrina_64.png");
		}
	}

	/// <summary>
	/// Takes a bool only to fit the Confirmed delegate.
	/// </summary>
	private void ExitGame (bool death = false) {
		Application.Quit ();
	}
	
	private void ResetGame (bool death = false)
	{
		Analytics.LogEvent("Reset Game", false, null);

		StartCoroutine (ResetGameCo (death));

	}


	/// <summary>
	/// Save files and throne room data are wiped before anything else. The current level root is
	/// remembered so RestartGame can replace it.
	/// </summary>
	IEnumerator ResetGameCo (bool death) {

		ThroneRoomData.Reset ();
		SaveGame.DeleteAllFiles (null);

		GameObject prev = null;
		if (ThroneRoom.instance != null) {
			prev = ThroneRoom.instance.gameObject;
		} else if (RandomTilemap.instance != null) {
			prev = RandomTilemap.instance.gameObject;
		}
		// Closes the pause menu without fading the HUD back in. When not coming from the death
		// screen, the 0.2 s wait lets that close run before the restart.
		StartCoroutine (SetPauseMenu (false, true, false));
		
		Debug.Log ("Death: " + death);
		if (! death) {
			yield return new WaitForSeconds(.2f);
		}
		CurrentGameData.Reset ();
		GameData.instance.Reset ();
		EpicSettings.gameExists = false;

		// From the pause menu the game restarts into the throne room with a full reset. From the
		// death screen, endDeath is set instead, so the waiting ShowDeath coroutine can finish.
		if (!death) {
			Debug.Log ("Restart Game!");
			EpicData.epicInstance.RestartGame (prev, NextLocation.ThroneRoom, true, true);
		} else {
			endDeath = true;
		}
	}
	
	/// <summary>
	/// Only matters when the on-screen stick is shown: floating controls hide the stick and its
	/// ghost hint.
	/// </summary>
	private void ToggleJoystick () {
		if (EpicSettings.showJoystick) {
			uiJoystic.HideUI (EpicSettings.floatingControls);
			parser.GetElement<UISprite> ("joystick_ghost").hidden = EpicSettings.floatingControls;
		}
	}

	/// <summary>
	/// Adapter from the button's touch event to the name-based dispatcher.
	/// </summary>
	public void ButtonPressed (UIButton button) {
		ActivateButton (button.name);
	}

	/// <summary>
	/// Dispatches on the element name. The checks are separate ifs, so one name can trigger several
	/// branches, for example the confirmation branch and then its OK callback. Hidden or disabled
	/// elements, and any press while buttons are refused, are ignored.
	/// </summary>
	private void ActivateButton (string name) {
		UIButton button = parser.GetElement<UIButton>(name);
		if (!_acceptButtons || button.hidden || button.disabled) {
			Debug.Log ("_accpetButtons " + _acceptButtons + " button.hidden " + button.hidden + " button.disabled " + button.disabled);
			return;
		}
		
		// Clears the on-screen stick so the touch that hit a button does not also register as
		// movement.
		uiJoystic.Reset ();
		Debug.Log (button.name);
		if (name == "death_continue") {
			endDeath = true;
		}
		if (name == "close_notifications") {
			notificationsClosed = true;
		}
		
		// Set by either difficulty button. The block below then finishes the start screen the same
		// way for both.
		bool Continue = false;
		if (name == "exit_game") {
			Confirm("Exit game?", new Confirmed(ExitGame));
		} 

		if (name == "casual_mode") {
			EpicSettings.casual = true;
			Continue = true;
		}
		if (name == "hardcore_mode") {
			EpicSettings.casual = false;
			Continue = true;
		}
		if (name == "trial_restart") {
			trialEndClosed = true;
			ResetGame ();
		}
		if (name == "buy") {
			BuyGame();
		}
		if (Continue) {
			Debug.Log ("start OK");
			// State 1 of the permadeath toggle means permadeath is on.
			EpicSettings.permadeath = parser.GetElement<UIStateButton>("permadeath_select").state == 1;
			
			Dictionary<string, string> analytics = new Dictionary<string, string> ();
			analytics.Add ("Casual Mode", EpicSettings.casual.ToString ());
			analytics.Add ("Permadeath", EpicSettings.permadeath.ToString ());
			Analytics.LogEvent ("Game Started", false, analytics);
			
			SetVisible ("start", false);
			startConfirmed = true;
			EpicSettings.difficultyLevelSet = true;
			FadeOutLogo ();
			HideControllerButtonSprites ();
		}
		
		// Returns from credits, help or the achievement list to the pause menu and re-applies its
		// per-scene button visibility.
		if (name == "submenu_back") {
			SetVisible ("pause_menu", true);
			SetVisible ("credits", false);
			SetVisible ("help", false);
			SetVisible ("submenu_back_button", false);
			if (achievementsUIOpen) {
				HideAchievementsUI ();
			}
			subMenuVisible = false;
			PauseMenuSetVisible ();
		}

		// The help page can also be opened from the upgrade menu. This returns there and shows the
		// track sprites again.
		if (name == "submenu_back_help") {
			SetVisible ("upgrade_menu", true);
			SetVisible ("help", false);
			subMenuVisible = false;
			HideUpgradeMenuTracks (false);
			UpdateControllerButtonStates ();
		}
		
		if (name == "credits") {
			SetVisible ("pause_menu", false);
			SetVisible ("credits", true);
			SetVisible ("submenu_back_button", true);
			subMenuVisible = true;
			if (controllersConnected) {
				controllerSelector.hidden = true;
				SetupControllerButtonSprite ("MenuGUI", parser.GetElement<UIButton> ("submenu_back"), "b");
			}
		}
		

		// The track start sprites are kept visible while the other track icons are hidden, and the
		// shoulder hints are hidden for the help page.
		if (name == "help") {
			SetVisible ("upgrade_menu", false);
			foreach (string track in tracks) {
				parser.GetElement<UISprite>("upgrade_start_" + track).hidden = false;
			}
			HideUpgradeMenuTracks ();
			SetVisible ("help", true);
			subMenuVisible = true;

			if (controllersConnected) {
				controllerSelector.hidden = true;
				SetupControllerButtonSprite ("MenuGUI", parser.GetElement<UIButton> ("submenu_back"), "b");
				if (leftShoulderSprite != null) {
					leftShoulderSprite.hidden = true;
				}
				if (rightShoulderSprite != null) {
					rightShoulderSprite.hidden = true;
				}
			} 
			UpdateControllerButtonStates ();
		}
		
		//ENDINGSTUFF
		if (name == "end_ending") {
			// Lets ShowGameEnding run past its wait loop.
			endEnding = true;
		}
		
		if (name == "pause") {
			StartCoroutine (SetPauseMenu (true));
		}
		
		if (name == "continue") {
			StartCoroutine (SetPauseMenu (false));
		}
		if (name == "debug_button" && UnityEngine.Debug.isDebugBuild) {
			Application.LoadLevel ("Debug");
		}
		//Map Menu
		if (name == "map_play") {
			// An index of -1 means the home castle is selected, so play returns home instead of
			// starting an adventure.
			if (selectedIndex > -1) {
				StartCoroutine (HideWorldMap ());
				EpicData.epicInstance.SetNextAdventureName(selected.adventureName);
			} else {
				StartCoroutine(HideWorldMap(true));
				EpicData.epicInstance.SetNextAdventureName(null);
			}
		}
		if (name == "map_back") {
			selectedIndex = -1;
			animateSelector = true;
			StartCoroutine (HideWorldMap (true));

			EpicData.epicInstance.SetNextAdventureName(null);
		}
		
		//MAIN MENU
		if (name == "music_select") {
			// The state button has already flipped when this runs: by its own touch, or by the
			// controller code that toggles it before calling ActivateButton. These branches only
			// copy the state into settings.
			int state = parser.GetElement<UIStateButton>(name).state;
			EpicSettings.music = state == 1;
		}
		
		if (name == "sound_select") {
			int state = parser.GetElement<UIStateButton>(name).state;
			EpicSettings.sound = state == 1;
		}
		
		if (name == "fixed_select") {
			int state = parser.GetElement<UIStateButton>(name).state;
			// Fixed, floating and tap-to-move act like radio buttons: choosing fixed switches the
			// other two off and updates their state buttons. Turning it off does nothing.
			if (state == 1) {
				EpicSettings.floatingControls = false;
				EpicSettings.tapToMove = false;
				parser.GetElement<UIStateButton>("floating_select").state = 0;
				parser.GetElement<UIStateButton> ("tapToMove_select").state = 0;
				ToggleJoystick();
			}
		}
		
		if (name == "virtual_select") {
			int state = parser.GetElement<UIStateButton> (name).state;
			EpicSettings.virtualController = state == 1;
		}
		
		if (name == "floating_select") {
			int state = parser.GetElement<UIStateButton>(name).state;
			EpicSettings.floatingControls = state == 1;
			ToggleJoystick();
		}
		
		if (name == "tapToMove_select") {
			int state = parser.GetElement<UIStateButton> (name).state;
			// Choosing tap-to-move switches fixed and floating off, mirroring the fixed branch
			// above.
			if (state == 1) {
				EpicSettings.tapToMove = true;
				EpicSettings.floatingControls = false;
				parser.GetElement<UIStateButton>("fixed_select").state = 0;
				parser.GetElement<UIStateButton>("floating_select").state = 0;
				ToggleJoystick ();
			}
		}
		
		if (name == "reset_game") {
			Confirm ("Reset ALL progress?", new Confirmed(ResetGame));
		}
		if (name == "achievements") {
			SocialWrapper.ShowLeaderboards ();
		}

		//Confirmations
		
		if (name.Contains ("confirmation")) {
			// Shared close path for confirmation_ok and confirmation_cancel. It returns to the
			// ending screen if one is open, otherwise to the pause menu.
			SetVisible("confirmation", false);
			confirmationVisible = false;
			HideControllerButtonSprites ();

			if (!endingScreenOpen) {
				SetVisible("pause_menu", true);
				PauseMenuSetVisible ();
				// PauseMenuSetVisible shows return_to_map whenever a random level exists, so it is
				// hidden again while the throne room is active.
				if (ThroneRoom.instance != null && ThroneRoom.instance.gameObject.activeInHierarchy) {
					parser.GetElement<UIButton> ("return_to_map").hidden = true;
				}
			} else {
				SetVisible("ending", true);
			}
			
			// The callback runs after the dialog has closed, so ResetGame and ExitGame start from
			// the restored menu state.
			if (name == "confirmation_ok") {
				confirmed(false);
			}
		}

		if (name == "return_to_map") {
			// Only acts inside a random level. The current adventure name is stored so the map can
			// return to it, carried items are reclaimed, the King is saved and the level
			// properties are deleted before the world map loads.
			StartCoroutine (SetPauseMenu (false, true, false));

			if (RandomTilemap.instance != null) {
				if (CurrentGameData.instance.currentAdventure != null) {
					CurrentGameData.instance.lastVisitedLocation = CurrentGameData.instance.currentAdventure.name;
				}
				
				EpicData.epicInstance.RestartGame (RandomTilemap.instance.gameObject, NextLocation.WorldMap, true, false);
				(EpicData.epicInstance.GetPlayer() as King).ReclaimItems(null);
				CurrentGameData.instance.previousQuest = null;
				if (controllerSelector != null) {
					controllerSelector.hidden = true;
					dontShowControllerSelector = true;
				}

				King.Save(true);
				GameData.instance.Reset ();
				LevelProperties.Delete();
			}
		}
		
		// The order matters: accept_upgrades and close_upgrades also contain "upgrade" and must be
		// handled before the generic branch. The gear is the text after the last underscore, so
		// "upgrade_sword" raises the "sword" track.
		if (name == "close_upgrades") {
			UpgradeData.instance.Cancel();
			CloseUpgradeMenu();
		} else if (name == "accept_upgrades") {
			UpgradeData.instance.Accept(player as King);
			CloseUpgradeMenu ();
			// Upgrades may raise max hitpoints, so the hearts are redrawn after accepting.
			UpdatePlayerHitpoints ();
		} else if (name.Contains ("upgrade")) {
			parser.GetElement<UIButton> ("accept_upgrades").disabled = false;
			IncreaseTrack(name.Substring(name.LastIndexOf ("_") + 1));
		}
		if (name.Contains ("degrade")) {
			DecreaseTrack(name.Substring(name.LastIndexOf ("_") + 1));
		}
		
		if (name == "end_ending_continue") {
			endEnding = true;
		}
		
		if (name == "end_ending_restart") {
			SetVisible ("ending", false);
			Confirm ("Reset ALL progress?", new Confirmed(ResetGame));
		}
		// Resets with death = true, so ResetGameCo only sets endDeath and does not restart itself.
		if (name == "death_restart") {
			Debug.Log ("restart");
			ResetGame (true);
		}
	}
	
	public IEnumerator HideWorldMap (bool returnHome = false)
	{
		// Both flags stay set until the iris has closed, so the map ignores input and cannot be
		// closed twice.
		animatingMenu = true;
		_acceptButtons = false;

		while (fanfarePlaying) {
			yield return null;
		}

		// Returning home eases the map back to x = 0. Each frame moves it a growing fraction t of
		// the remaining distance, so it speeds up over about 0.5 s. The icons and selector follow
		// it.
		if (returnHome) {

			float t = 0;
			while (t < 1) {
				worldMap.position = Vector3.Lerp(worldMap.position, Vector3.zero, t);
				worldMapRight.position = worldMap.position + new Vector3(worldMap.width, 0, 0);
				UpdateWorldMapIconPositions();
				UpdateSelector();
				CurrentGameData.instance.lastVisitedLocation = null;
				yield return null;
				t += Time.deltaTime * 2;
			}
			worldMap.position = Vector3.zero;
		}
		// The iris closes on the home castle, or on the selected icon. The icon's frame y is
		// flipped with Screen.height before the per-type iris offset, scaled by the map, is added.
		Overlay.IrisEffect(returnHome ? playerCastlePosition * worldMap.scale.x : new Vector2(selected.sprite.frame.x, Screen.height - selected.sprite.frame.y) + selectorOffsets[selected.type].irisOffset * worldMap.scale.x, false);
		yield return new WaitForSeconds (1.6f);
		
		_acceptButtons = true;

		// After the 1.6 s iris, every sprite created for the map is destroyed and the references
		// are cleared, so ShowWorldMapCo builds a fresh map next time.
		UIToolkit.instances["WorldMapGUI"].renderer.enabled = false;
		worldMapOpen = false;
		if (nextCastleMarker != null) {
			nextCastleMarker.destroy ();
			nextCastleMarker = null;
		}
		foreach (AdventureInfo info in mapAdventures) {
			if (info.sprite != null) {
				info.sprite.destroy();
				info.sprite = null;
				if (info.glowSprite != null) {
					info.glowSprite.destroy();
					info.glowSprite = null;
				}
			}
		}
		SetVisible ("world_map_gui", false);

		if (selector != null) {
			selector.destroy();
		}
		selector = null;

		worldMap.destroy ();
		worldMapRight.destroy ();
		worldMap = null;
		worldMapRight = null;

		// Lets the destroyed map textures be released right away.
		Resources.UnloadUnusedAssets ();
		
		animatingMenu = false;
	}

	public void SetBossBarName (string bossName) {
		parser.GetElement<UITextInstance> ("boss_name").text = bossName;
	}

	public void PopBossBar (string bossName, bool popIn, string altBarImage = null) {

		if (altBarImage != null) {
			uiBossBar.setBarImage(altBarImage);
		}
		// The slide distance is 1.5 times the frame height times customScale. Popping in moves the
		// bar from that offset back to where it sits; popping out reverses this, and HideBossBar
		// runs after 1.5 s to restore position and value.
		Vector3 starty = new Vector3 (0, parser.GetSizeFor ("ui_boss_health_frame.png", "MenuGUI").y * 1.5f * UI.instance.customScale, 0);
		Vector3 endy = Vector3.zero;
		
		
		if (!popIn) {
			endy = starty;
			starty = Vector3.zero;
			Invoke ("HideBossBar", 1.5f);
		} else {				
			SetVisible ("boss", true);
			parser.GetElement<UITextInstance> ("boss_name").text = bossName;
		}
		
		Vector3 start = uiBossBar.position - starty;
		Vector3 end = uiBossBar.position - endy;
		uiBossBar.positionFromTo (1, start, end, Easing.Circular.easeOut);
	}
	
	/// <summary>
	/// Restores the position captured in UIParsed and refills the bar before hiding it.
	/// </summary>
	private void HideBossBar () {
		uiBossBar.position = bossBarOriginalPosition;
		uiBossBar.value = 1;
		SetVisible ("boss", false);
	}
	
	public void UpdateBossBar (float value) {
		uiBossBar.value = value;
	}
	
	public void NextLevel ()
	{
		timeSinceLevelStart = 0;
	}
	
	/// <summary>
	/// In the editor only Space counts; in builds, any key pressed this frame counts.
	/// </summary>
	public bool WaitForUserResponce ()
	{
		if (Application.isEditor) {
			return Input.GetKey (KeyCode.Space);
		} else {
			return Input.anyKeyDown;
		}
	}
	
	
	/// <summary>
	/// Checked in order: the stick's action flag, a tap in tap-to-move mode, then the Fire1 button.
	/// Nothing counts while raw input is off.
	/// </summary>
	protected override bool OnGetActionButton ()
	{
		if (!_acceptInput) {
			return false;
		}

		if (uiJoystic != null && uiJoystic.action) {
			return true;
		}
		if (tapToMove && uiJoystic != null && uiJoystic.GetTap ()) {
			return true;
		}
		return Input.GetButton("Fire1");
	}

	

	public override void SetTarget (GameCharacter target)
	{

	}

	/// <summary>
	/// Gives the pooled slot random 0–1 weights for mixing each axis's two curves, so two floaters
	/// of the same kind take different paths. The text starts at the scale curve's first value, or
	/// at the fixed scale.
	/// </summary>
	private void SetupFloater (int i, Floater floater) {

		floaters[i].timeElapsed = 0;
		floaters [i].xCurve = UnityEngine.Random.value;
		floaters [i].yCurve = UnityEngine.Random.value;
		floaters [i].floater = floater;
		floaters [i].floaterText.textScale = floater.scaleAsCurve ? floater.scaleCurve.Evaluate(0) : floater.scale;
	}

	/// <summary>
	/// On low-end devices, the five curves of each floater are sampled into tables here, so
	/// HandleFloaters reads lookups instead of evaluating curves.
	/// </summary>
	private void SetupFloaterDictionary () {
		floaterDictionary = new Dictionary<string, Floater> ();
		foreach (Floater floater in floaterData) {
			if (EpicSettings.lowEndDevice) {
				BakeCurve(floater.scaleCurve);
				BakeCurve(floater.xCurve1);
				BakeCurve(floater.xCurve2);
				BakeCurve(floater.yCurve1);
				BakeCurve(floater.yCurve2);
			}
			floaterDictionary.Add (floater.name, floater);
 		}
	}

	UIText combatFloaterText;
	UIText uiFloaterText;
	/// <summary>
	/// A fixed pool of 100 slots, allocated by the first ShowFloater. A slot whose floater is null
	/// has never been used; a slot whose text is hidden is free for reuse.
	/// </summary>
	FloaterInfo[] floaters;

	public override void ShowFloater (string message, Vector2 position, string floaterName)
	{
		//flip vertical location from opengl

		if (!uiParsed) {
			// Floater text and the dictionary are not ready before the layout is parsed, so early
			// calls are dropped. floaterName must be a key of floaterDictionary.
			return;
		}

		Floater floater = floaterDictionary[floaterName];

		// Combat positions arrive with y measured from the bottom and are flipped to measure from
		// the top. Menu positions are only negated into UI space.
		if (!floater.menuFloater) {
			position.y = Screen.height - position.y;
		} else {
			position.y = -position.y;
		}

		if (floaters == null) {
			floaters = new FloaterInfo[100];
		}

		UIText sourceFloaterText = floater.menuFloater ? uiFloaterText : combatFloaterText;

		// Takes the first slot that is either never used, which creates a text instance, or hidden
		// and of the same menu/combat kind, which reuses its text. When all 100 slots are busy,
		// the message is not shown.
		for (int i = 0; i < floaters.Length; ++i) {

			if (floaters[i].floater == null) {
				UITextInstance text = sourceFloaterText.addTextInstance(message, position.x, position.y, 1, 0, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);

				if (floater.menuFloater) {
					// Menu floaters get depth -5 and a re-sort so they draw above the menu
					// sprites.
					text.depth = -5;
					UIToolkit.instances["MenuGUI"].sort();
				}

				floaters[i].floaterText = text;

				floaters[i].originalPosition = text.position;
				SetupFloater(i, floater);
				break;
			} else {
				if (floaters[i].floaterText.hidden && floaters[i].floater.menuFloater == floater.menuFloater) {
					
					floaters[i].floaterText.hidden = false;

					floaters[i].floaterText.text = message;
					floaters[i].originalPosition = new Vector3(position.x, -position.y, -5);

					SetupFloater(i, floater);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Each heart sprite stands for two hitpoints, with full hearts for each pair and a half heart
	/// for an odd point. Everything after the last lit heart is hidden. With 5 hp, hearts 0 and 1
	/// are full, heart 2 is half, and hearts from index 3 on are hidden. With 1 hp only heart 0
	/// shows as half; with 0 hp all are hidden.
	/// </summary>
	private void DrawHearts (int hitpoints)
	{
		if (hearts == null) {
			return;
		}

		// cap hp to max
		if (hitpoints > player.maxHitpoints) {
			// Values above the current maximum are drawn as the maximum.
			hitpoints = player.maxHitpoints;
		}
		
		int index = 0;
		for (int i = 0; i < hitpoints / 2; ++i) {
			hearts[i].setSpriteImage ("ui_heart_full_large.png");
			hearts[i].hidden = false;
			index = i;
		}
		if (hitpoints % 2 != 0) {
			if (hitpoints > 1) {
				index ++;
			}
			hearts[index].hidden = false;
			// When max hp is odd, the last slot is the small one-point heart from
			// CreateHeartSprites, so its full image already means one point and it is not switched
			// to half.
			if (player.maxHitpoints % 2 == 0 || index < hearts.Length - 1) {
				hearts [index].setSpriteImage ("ui_heart_half_large.png");
			}
		}
		if (hitpoints > 0) {
			index ++;
		}
		// cap hearts visiblity to actual hp value
		for (int i = index; i < hearts.Length; i++) {
			// Hides every slot after the last lit one.
			hearts[i].hidden = true;
		}
	}

	protected UISprite CreateSpriteOn(string atlas, string objName, string spriteName, int depth) {
		UIObject uIObj = parser.GetElement<UIObject>(objName);
		return CreateSpriteOn(atlas, uIObj, spriteName, depth);
	}
	
	/// <summary>
	/// Places a new sprite at the object's top-left corner. y is negated because the Rect takes a
	/// downward-positive y while UI positions are negative downwards. The ".png" extension is
	/// appended here, so spriteName comes without it.
	/// </summary>
	protected UISprite CreateSpriteOn(string atlas, UIObject uiObj, string spriteName, int depth) {
		float x = uiObj.position.x;
		float y = -uiObj.position.y;
		string spriteFile = spriteName + ".png";
		
		UITextureInfo textureInfo = UIToolkit.instances[atlas].textureInfoForFilename(spriteFile);
		Rect spriteRect = new Rect(x, y, textureInfo.frame.width * UI.instance.customScale, textureInfo.frame.height * UI.instance.customScale);
		UISprite sprite = new UISprite(spriteRect, depth, textureInfo.uvRect);
		sprite.name = spriteName;
		
		UIToolkit.instances[atlas].addSprite(sprite);
		return sprite;
	}
	
	/// <summary>
	/// Appends the extension so callers can pass bare image names.
	/// </summary>
	protected void UpdateSprite(UISprite sprite, string image) {
		sprite.setSpriteImage(image + ".png");
	}
	
	/// <summary>
	/// Sizes the sprite by the atlas source size times customScale. The file name is stored on the
	/// sprite, so later code can switch images by string replacement, such as "normal" to
	/// "upgraded".
	/// </summary>
	private UISprite CreateSprite(string toolkit, string name, int depth) {
		UITextureInfo textureInfo = UIToolkit.instances[toolkit].textureInfoForFilename(name);
		textureInfo.spriteSourceSize.width *= UI.instance.customScale;
		textureInfo.spriteSourceSize.height *= UI.instance.customScale;
		UISprite sprite = new UISprite(textureInfo.spriteSourceSize, depth, textureInfo.uvRect);
		sprite.name = name;
		sprite.filename = name;
		UIToolkit.instances[toolkit].addSprite(sprite);
		
		return sprite;
	}
	

	/// <summary>
	/// True while any full-screen menu is up. Achievement popups, build indicators and the HUD
	/// fade-in wait on it.
	/// </summary>
	public bool menusOpen {get{return upgradeMenuOpen || worldMapOpen || endingScreenOpen || paused || notificationOpen;}}

	public bool WorldMapOpen() {
		return worldMapOpen;
	}

	/// <summary>
	/// Destroys any previous sprites and builds one container per two hitpoints, plus a small frame
	/// and heart for an odd last point. A row wraps when its counter passes heartsPerRow, so 7
	/// gives 8 hearts per row, with later rows stepping down by the container height.
	/// </summary>
	private void CreateHeartSprites (int hitpoints)
	{	ZenderixDebug.Log ("Create Heart Sprites " + hitpoints);
		if (heartContainers != null) {
			foreach (UISprite sprite in heartContainers) {
				sprite.destroy();
			}
			foreach (UISprite sprite in hearts) {
				sprite.destroy();
			}
		}

		heartContainers = new UISprite[Mathf.CeilToInt(hitpoints / 2f)];
		hearts = new UISprite[heartContainers.Length];
		float x = 0;
		float y = 0;
		int row = 0;
		for (int i = 0; i < hitpoints / 2; ++i) {
			UISprite container = CreateSprite("Ingame", "ui_heart_frame_large.png", 0);
			container.position = new Vector3(x, y, 0) + heartsStartPosition;
			hearts[i] = CreateSpriteOn("Ingame", container, "ui_heart_full_large", -1);
			
			x += container.width + heartSpacing;
			row++;
			if (row > heartsPerRow) {
				y -= container.height;
				x = 0;
				row = 0;
			}
			heartContainers[i] = container;
		}
		if (hitpoints % 2 != 0) {
			UISprite container = CreateSprite("Ingame", "ui_heart_frame_small.png", 0);
			container.position = new Vector3(x, y, 0) + heartsStartPosition;
			hearts[hearts.Length - 1] = CreateSpriteOn("Ingame", container, "ui_heart_full_small", -1);
			heartContainers[heartContainers.Length - 1] = container;
		}
	}

	/// <summary>
	/// Element names follow an 8-per-row grid: index 10 gives "hpframe_2_1".
	/// </summary>
	private UISprite GetHeartContainer (int index) {
		string containerName = "hpframe_" + (index % 8) + "_" + (index / 8);
		return parser.GetElement<UISprite> (containerName);
	}
	
	public override void UpdatePlayerHitpoints ()
	{
		DrawHearts (player.hitpoints);
	}
	
	/// <summary>
	/// Rebuilds the sprites for the new maximum before drawing the current value, so the array
	/// length matches max hp.
	/// </summary>
	public void UpdateHearts (int hitpoints, int maxHitpoints)
	{
		CreateHeartSprites(maxHitpoints);
		DrawHearts(hitpoints);
	}


	/// <summary>
	/// Converts the relative offset to pixels: (0.05, -0.1) on a 1000×800 screen gives (50, -80).
	/// </summary>
	Vector3 heartsStartPosition {
		get {
			return new Vector3 (heartsStartPositionRelative.x * Screen.width, heartsStartPositionRelative.y * Screen.height);
		}
	}

	public Vector3 heartsStartPositionRelative = Vector3.zero;

	public float heartSpacing;
	
	/// <summary>
	/// Fades the whole atlas through its material's _TintColor over 1 / speed seconds. Fading in
	/// enables the renderer and runs from clear to the current tint.
	/// </summary>
	private IEnumerator FadeGUI (string gui, bool fadeOut, float speed = 1) {
		Material guiMaterial = UIToolkit.instances[gui].renderer.material;
		Color start = (fadeOut ? guiMaterial.GetColor("_TintColor") : Color.clear);
		Color end = (fadeOut ? Color.clear : guiMaterial.GetColor("_TintColor"));
		
		if (!fadeOut) {
			UIToolkit.instances[gui].renderer.enabled = true;
			guiMaterial.SetColor("_TintColor", start);
		}
		
		float t = 0;
		Color color;
		while (t < 1) {
			color = Color.Lerp(start, end, t);
			guiMaterial.SetColor("_TintColor", color);
			
			yield return null;
			t += Time.deltaTime * speed;
		}
		
		// After fading out, the tint is reset to gray. The next fade-in reads the current tint as
		// its target, so without this it would fade to clear.
		if (fadeOut) {
			UIToolkit.instances[gui].renderer.enabled = false;
			guiMaterial.SetColor("_TintColor", Color.gray);
		} else {
			guiMaterial.SetColor("_TintColor", end);
		}
	}


	/// <summary>
	/// Moves and turns the menu camera onto the main camera's pose over 1 / cameraFadeSpeed
	/// seconds, then switches to the main camera. SetPauseMenu refuses to open while the menu
	/// camera is still active.
	/// </summary>
	public IEnumerator FadeCamera () {
		Vector3 startPos = menuCamera.position;
		Quaternion startRot = menuCamera.rotation;
		
		Vector3 endPos = mainCamera.transform.position;
		Quaternion endRot = mainCamera.transform.rotation;
		float t = 0;
		while (t < 1) {
			menuCamera.position = Vector3.Lerp (startPos, endPos, t);
			menuCamera.rotation = Quaternion.Lerp (startRot, endRot, t);
			yield return null;
			t += Time.deltaTime * cameraFadeSpeed;
		}
		menuCamera.gameObject.SetActive (false);
		mainCamera.camera.enabled = true;
	}
	
	public float cameraFadeSpeed = 1f;
	
	public Transform menuCamera;
	private Transform mainCamera;

	UITextInstance fpsText;

	#region Floaters

	public AnimationCurve floaterRiseCurve1;
	public AnimationCurve floaterRiseCurve2;
	public AnimationCurve floaterXCurve1;
	public AnimationCurve floaterXCurve2;
	public AnimationCurve coinRiseCurve1;
	public AnimationCurve coinRiseCurve2;
	public AnimationCurve coinXCurve1;
	public AnimationCurve coinXCurve2;

	struct AchievementData {
		public string text;
		public string icon;
		public string points;

		public AchievementData (string text, string icon, string points) {
			this.text = text;
			this.icon = icon;
			this.points = points;
		}
	}

	/// <summary>
	/// One pooled floating-text slot. xCurve and yCurve hold the random mixing weights from
	/// SetupFloater, not curves.
	/// </summary>
	struct FloaterInfo {
		public UITextInstance floaterText;
		public float timeElapsed;
		public Vector3 originalPosition;
		public float xCurve;
		public float yCurve;
		public Floater floater;

		public FloaterInfo (UITextInstance floaterText, Vector3 originalPosition, Floater floater) {
			xCurve = UnityEngine.Random.value;
			yCurve = UnityEngine.Random.value;
			this.floater = floater;
			this.floaterText = floaterText;
			this.timeElapsed = 0;
			this.originalPosition = originalPosition;
		}
	}

	/// <summary>
	/// Progress is elapsed time over the floater's length. Each axis offset mixes its two curves by
	/// the slot's random weight and scales by the screen size. With weight 0.25 and curve values
	/// 0.2 and 0.4, y = (0.05 + 0.3) × screen height.
	/// </summary>
	private void HandleFloaters () {
		if (floaters != null) {
			for (int i = 0; i < floaters.Length; ++i) {
				FloaterInfo info = floaters [i];
				if (info.floater != null && !info.floaterText.hidden) {
					info.timeElapsed += Time.deltaTime;
					float lerp = info.timeElapsed / info.floater.length;
					float floaterY = (GetCurveValue (info.floater.yCurve1, lerp) * info.yCurve + GetCurveValue (info.floater.yCurve2, lerp) * (1 - info.yCurve)) * Screen.height;
					float floaterX = (GetCurveValue (info.floater.xCurve1, lerp) * info.xCurve + GetCurveValue (info.floater.xCurve2, lerp) * (1 - info.xCurve)) * Screen.width;
					info.floaterText.position = info.originalPosition + new Vector3 (floaterX, floaterY, 0);
					info.floaterText.color = info.floater.gradient.Evaluate (lerp);
					if (info.floater.scaleAsCurve) {
						info.floaterText.textScale = GetCurveValue (info.floater.scaleCurve, lerp);
					}
					
					// Hiding the text frees the slot for ShowFloater. The struct is a copy, so the
					// changed elapsed time is written back below.
					if (info.timeElapsed > info.floater.length) {
						info.floaterText.hidden = true;
					}
					floaters [i] = info;					
				}
			}
		}
	}
	public Gradient coinFloater;
	public Gradient blockFloater;

	
	Dictionary<string, Floater> floaterDictionary;
	public Floater[] floaterData;
	
	public void FadeOutLogo() {
		StartCoroutine(FadeOutLogoCo());
	}
	
	/// <summary>
	/// Lowers the logo's alpha from 1 to 0 over one second. Its original tint is then restored
	/// before deactivating, so the shared material looks normal if the logo is shown again.
	/// </summary>
	IEnumerator FadeOutLogoCo () {
		Color start = logo.renderer.material.GetColor("_TintColor");
		Color color = start;
		float t = 0;
		
		while (t < 1) {
			color.a = Mathf.Lerp (1, 0, t);
			logo.renderer.material.SetColor("_TintColor", color);
			yield return null;
			t += Time.deltaTime;
		}
		
		logo.renderer.material.SetColor("_TintColor", start);
		logo.SetActive (false);
		logoVisible = false;
	}

	UITextInstance crateName;
	Vector2 crateNamePosition;
	Transform currentlyActiveRepositionable;
	/// <summary>
	/// The label is anchored this many world units above the target's origin.
	/// </summary>
	public float targetableEntityTextHeight = .5f;
	public Vector2 targetableEntityTextOffset = Vector2.zero;

	/// <summary>
	/// Stops OnUpdate from tracking the last target and hides the indicator.
	/// </summary>
	public void HideFloatingText(Transform t) {
		currentlyActiveRepositionable = null;
		SetVisible ("build_indicator", false);
		isBuildIndicatorVisible = false;
	}

	/// <summary>
	/// Projects a point above the target to the screen, shifts it into UI space with y negative
	/// downwards, and adds the layout offset of crate_name. If the main camera is not cached yet,
	/// it is looked up, first as Camera.main and then by name.
	/// </summary>
	private void RepositionObject (Transform t) {
		if (t == null) {
			return;
		}
		if (mainCamera == null) {
			mainCamera = Camera.main.transform;
			if (mainCamera == null) {
				mainCamera = GameObject.Find("Main Camera").transform;
			}
		}
		Vector2 screenPosition = mainCamera.camera.WorldToScreenPoint(t.position + Vector3.up * targetableEntityTextHeight);
		screenPosition.y -= Screen.height;
		crateName.position = screenPosition + crateNamePosition;
	}

	public bool IsTargeted (Transform t) {
		return currentlyActiveRepositionable == t;
	}
	
	#endregion
	
	public void LevelExited() {
		SetVisible ("achievement_popup", false);
		if (achievementEffectObject != null) {
			achievementEffectObject.SetActive (false);
		}
		ShowDirectionArrow (false, 0);
		SetVisible ("boss", false);
		SetRecordingButtonVisible (false);
	}
	
	UISprite directionArrow;

	Vector3 directionArrowPosition;
	int directionArrowDirection;
	
	/// <summary>
	/// Direction 1 puts the arrow at the right edge turned 90 degrees; any other value puts it at
	/// the left edge turned -90. Hiding keeps the sprite for reuse.
	/// </summary>
	public void ShowDirectionArrow (bool show, int direction) {

		if (!show) {
			if (directionArrow != null) {
				directionArrow.hidden = true;
			}
			return;
		}

		if (directionArrow == null) {
			directionArrow = CreateSprite("Ingame", "epic_map_arrow.png", -1);
		} else {
			directionArrow.hidden = false;
		}

		float x = direction == 1 ? Screen.width - directionArrow.width : directionArrow.width;
		float y = -Screen.height / 2 - directionArrow.height / 2 * direction;
		directionArrow.eulerAngles = new Vector3(0, 0, direction == 1 ? 90 : -90);

		directionArrowDirection = direction;

		Vector3 pos = new Vector3 (x, y, -1);
		directionArrow.position = pos;
		directionArrowPosition = pos;
	}

	private void AnimateDirectionArrow () {
		if (directionArrow != null) {
			// Bounces by up to a quarter of the arrow's width at 30 units per second, toward the
			// screen centre: leftwards for direction 1, rightwards for -1.
			float offset = Mathf.PingPong(Time.time * 30f, directionArrow.width / 4) * -directionArrowDirection;
			directionArrow.position = directionArrowPosition + new Vector3(offset, 0, 0);
		}
	}
	
	/// <summary>
	/// The coin icon is kept directly left of the gold text, so it shifts as the number gets wider.
	/// 0 is written explicitly because the pattern renders it empty.
	/// </summary>
	public void UpdateGold ()
	{
		int playerGold = player.GetStatAsInt("Gold");
		if (playerGold > 0) {
			coinText.text = playerGold.ToString ("#,###,###");
		} else {
			coinText.text = "0";
		}
	
		coinSprite.position = new Vector3 (coinText.position.x - (coinText.width + coinSprite.width), coinSprite.position.y, coinSprite.position.z);
	}
	
	/// <summary>
	/// Re-runs the UI scaling, then re-lays the hearts with the same wrap rule as
	/// CreateHeartSprites (a row counter passing heartsPerRow), and refreshes the parsed layout,
	/// gold and pause backdrop.
	/// </summary>
	private void RefreshUI () {
		UI.instance.RefreshUI();
		float x = 0;
		float y = 0;
		
		int row = 0;
		if (heartContainers == null) {
			return;
		}
		for (int i = 0; i < heartContainers.Length; ++i) {
			Vector3 newPos = new Vector3(x, y, 0) + heartsStartPosition;
			heartContainers[i].position = newPos;
			hearts[i].position = newPos;
			x += heartContainers[i].width + heartSpacing;
			row++;
			if (row > heartsPerRow) {
				y -= heartContainers[i].height;
				x = 0;
				row = 0;
			}
		}

		parser.RefreshUI ();
		UpdateGold ();
		if (pauseMenuBG != null) {
			pauseMenuBG.setSize(Screen.width, Screen.height);
		}
	}
	
	public override void SetText (string textId, string text)
	{
		parser.GetElement<UITextInstance>(textId).text = text;
	}
	
	public override void SetProgressBar (string barId, float progress)
	{
		parser.GetElement<UIProgressBar>(barId).value = progress;
	}
	
	public override void SetImage (string spriteId, string image)
	{
		parser.GetElement<UISprite>(spriteId).setSpriteImage(image);
	}
	
	public int heartsPerRow = 7;

	/// <summary>
	/// Toggles the pause menu. SetPauseMenu's guards can still refuse the request.
	/// </summary>
	public void PauseButtonPressed (string id) {
		
		Debug.Log ("Set Pause Menu: " + !paused);
		
		StartCoroutine (SetPauseMenu (!paused));
	}
	
	/// <summary>
	/// Opening the pause menu on resume means play does not continue unattended. OnUpdate also
	/// calls this with false when the screen leaves the very narrow aspect.
	/// </summary>
	private void OnApplicationPause (bool pause) {
		if (!pause && parser != null && !paused) {
			StartCoroutine(SetPauseMenu(true, true, true));
		}
	}

	/// <summary>
	/// Recomputed every OnUpdate from the controller plugin's count. In the editor it counts as
	/// connected unless the debugger asks for the on-screen stick.
	/// </summary>
	bool controllersConnected;
	bool goldUpdated;
	int storyAchIndex;
	bool sideview;

	/// <summary>
	/// Per-frame driver. The global checks (controllers, resize, start/back buttons) run even while
	/// paused. Everything after the paused return, such as floaters, HUD, deaths and achievements,
	/// runs only during play.
	/// </summary>
	protected override void OnUpdate () {

		bool wasConnected = controllersConnected;
		controllersConnected = (Application.isEditor && !EpicDebugger.instance.showJoystic) || AppleControllerPlugin.GetControllers () > 0;

		if (wasConnected != controllersConnected) {
			OnControllerConnected(controllersConnected);
		}

		if (!uiParsed) {
			// Without a parsed layout the object destroys itself. Destroy takes effect after this
			// frame's updates, so the rest of this call still runs.
			Destroy (gameObject);
		}

		if (controllersConnected && paused) {
			PauseMenuControlsUpdate ();
		}

		float aspect = (float)Screen.width/Screen.height;
		// A resize is handled only while buttons are accepted. For normal aspects the full layout
		// is refreshed and the width remembered. For very narrow ones only the backdrop is
		// resized, and lastWidth is left unchanged so the full refresh is retried later.
		if (Screen.width != lastWidth && _acceptButtons) {
			if (aspect > 0.3f) {
				RefreshUI ();
				lastWidth = Screen.width;
			} else {
				if (pauseMenuBG != null) {
					UI.instance.RefreshUI();
					pauseMenuBG.setSize(Screen.width, Screen.height);
				}
			}
		}

		// Start always toggles pause. Back toggles pause only when no menu is open. With a menu
		// open, Back backs out of the upgrade, pause, start or ending screen.
		if (Input.GetButtonUp ("Start") || (!menusOpen && IsBackButtonPressed ())) {
			PauseButtonPressed (null);
		} else if (IsBackButtonPressed ()) {
			if (upgradeMenuOpen) {
				UpgradeData.instance.Cancel ();
				CloseUpgradeMenu ();
			}
			if (paused) {
				HandlePauseMenuBack ();
			}
			if (startShown && !startConfirmed) Application.Quit ();

			if (endingScreenOpen) {
				if (currentMenu == DEATH_MENU) {
					ActivateButton("death_restart");
				} else if (currentMenu == ENDING_MENU) {
					ActivateButton ("end_ending_continue");
				} else if (currentMenu == 3) {
					ActivateButton("trial_restart");
				}
			}
		}
		// Leaving trial mode while the trial screen is open closes it.
		if (endingScreenOpen && currentMenu == 3 && !EpicSettings.trial) {
			trialEndClosed = true;
		}
		if (achievementsUIOpen) {
			AchievementsUIUpdate ();
		}

		if (paused) {
			return;
		}

		if (acceptInput) {
			// An aspect below 0.3, such as 300×1200 = 0.25, freezes time and dims the screen.
			// Widening again opens the pause menu through OnApplicationPause(false).
			if (aspect < 0.3f) {
				if (!sideview) {
					sideview = true;
					Time.timeScale = 0;
					SetPauseMenuBG (true);
					UIToolkit.instances["Ingame"].renderer.enabled = false;
				}
			} else if (sideview) {
				sideview = false;
				OnApplicationPause (false);
				UIToolkit.instances["MenuGUI"].renderer.enabled = true;
			}
		}

		HandleFloaters ();

		if (Input.GetKeyUp (KeyCode.U)) {
			ShowUpgradeMenu ();
		}
		if (!goldUpdated && player != null) {
			goldUpdated = true;
			UpdateGold();
		}
		if (UnityEngine.Debug.isDebugBuild && Input.GetKeyUp (KeyCode.Alpha1)) {
			storyAchIndex ++;
			if (storyAchIndex == 10) {
				storyAchIndex = 1;
			}
			string id = "DW_EPIC_ADVENTURE_STORY" + storyAchIndex;
			ShowAchievement (Achievements.GetName (id), Achievements.GetIcon(id), Achievements.GetPoints(id));
		}

		joystick.x = Input.GetAxis("Horizontal"); 
		joystick.y = Input.GetAxis("Vertical"); 


		timeSinceLevelStart += Time.deltaTime;
		lastFPSUpdate += Time.deltaTime;
		frames ++;

		// Any time scale below 1 is reset to 1 once 0.2 s of scaled time has passed. At 0.5 that
		// takes about 0.4 real seconds; at 0 no time accumulates here.
		if (Time.timeScale < 1) {
			slowTimeElapsed += Time.deltaTime;
			if (slowTimeElapsed > .2f) {
				Time.timeScale = 1;
			}
		} else {
			slowTimeElapsed = 0;
		}

		// The player is cast to King here, so the current player must be one.
		if (!controllable && player != null && player.started && ((King)player).controllable) {
			controllable = true;
		} else if (controllable && player == null) {
			controllable = false;
		}

		// On a new game, a key press after the intro dismisses the logo and glides the menu camera
		// into the main camera.
		if (logoVisible && anyKey && EpicSettings.gameExists && !Overlay.animating) {
			FadeOutLogo ();
			StartCoroutine(FadeCamera());
		}



		// The HUD fades in once no menu is open, the player is controllable and more than 10
		// frames have run.
		if (!menusOpen && !UIToolkit.instances["Ingame"].renderer.enabled && controllable && frames > 10) {
			UIToolkit.instances["Ingame"].renderer.enabled = true;
			StartCoroutine(FadeGUI("Ingame", false, 1));
		}


		if (currentlyActiveRepositionable != null) {
			RepositionObject(currentlyActiveRepositionable);
		}
		
		AnimateDirectionArrow ();


		// Hearts are built the first time the player is controllable and redrawn only when
		// hitpoints change.
		if (controllable) {
			if (hearts == null) {
				CreateHeartSprites (player.maxHitpoints);
			}
			
			int hitpoints = player.hitpoints;
			if (hitpoints != lastHp) {
				DrawHearts(hitpoints);
				lastHp = hitpoints;
			}
		} else if (player == null && GameData.instance.gameRunning) {

			ThroneRoomData data = ThroneRoomData.Load ();
			SetJourneyMeterVisible (false);
			StartCoroutine (FadeGUI ("Ingame", true, 3));
			if (!EpicSettings.permadeath) {
				if (data.GetWaypointLevel () > 0) {
					CurrentGameData.instance.skipThroneRoom = true;
				} else {
					LevelProperties.Delete ();
				}

				EpicData.epicInstance.RestartGame (RandomTilemap.instance.gameObject, CurrentGameData.instance.adventureCompleted ? NextLocation.WorldMap : NextLocation.SpawnablePrevious, true, false);
			} else {
				Debug.Log ("Permadeath");
				EpicData.epicInstance.RestartGame (RandomTilemap.instance.gameObject, NextLocation.ThroneRoom, true, true);
			}
		}

		// Starts one queued popup at a time; FadeAchievement clears showingAchievement when it
		// finishes.
		if (!showingAchievement && achievementQueue != null && achievementQueue.Count > 0 && !menusOpen) {
			AchievementData data = achievementQueue.Pop();
			StartCoroutine (FadeAchievement (data.text, data.icon, data.points));
		}

		if (EpicDebugger.instance.displayFPS) {
			// Updates the readout about once a second: 58 frames in 1.02 s shows 56.86.
			if (lastFPSUpdate > 1) {
				if (fpsText == null) {
					fpsText = parser.GetElement<UITextInstance>("fps");
				}
				float fps = frames / lastFPSUpdate;
				lastFPSUpdate = 0;
				frames = 0;
				if (fpsText.hidden) fpsText.hidden = false;
				fpsText.text = fps.ToString("0.00");
			}
		} else { 
			if (!wasFPShidden) {
				parser.GetElement<UITextInstance>("fps").hidden = true; 
				wasFPShidden = true;
			}
		}

		// The current small journey room bobs up to 7 scaled units, eased, around its stored
		// position.
		if (animatingJourneyMeterSprite != null && !animatingJourneyMeterSprite.hidden) {
			float offset = Easing.Circular.easeOut(Mathf.PingPong(Time.time * 2, 1)) * 7;
			offset *= UI.instance.scale;
			animatingJourneyMeterSprite.position = animatingJourneyMeterSpritePosition + new Vector3(0, offset, 0);
		}

		// Controller navigation for whichever menu is open. The pause menu is handled earlier
		// because this point is not reached while paused.
		if (controllersConnected) {
			if (upgradeMenuOpen) {
				UpgradeMenuControlsUpdate();
			}

			if (startShown && !startConfirmed) {

				MenuControlsUpate (startMenuButtons, false);
			}

			if (endingScreenOpen) {
				if (currentMenu == DEATH_MENU) {
					MenuControlsUpate(deathMenuButtons, true);
				}
				if (currentMenu == ENDING_MENU) {
					MenuControlsUpate(endingMenuButtons, true);
				}
			}
		}
	}

	/// <summary>
	/// Lists in navigation order for MenuControlsUpate.
	/// </summary>
	string[] startMenuButtons = new string[] {"casual_mode", "hardcore_mode", "permadeath_select"};
	string[] deathMenuButtons = new string[] {"death_restart", "death_continue"};
	string[] endingMenuButtons = new string[] {"end_ending_continue", "end_ending_restart"};
	/// <summary>
	/// Pause menu layout as rows by columns for controller movement. An empty cell is skipped.
	/// "&lt;" stands for the button to its left, so moving onto row 1, column 1 selects
	/// sound_select.
	/// </summary>
	string[,] pauseMenuGrid = new string[,] {{"music_select", "help", "continue"},{"sound_select", "<", string.Empty},{"reset_game", "return_to_map", string.Empty},{"credits", "achievements", string.Empty}};

	/// <summary>
	/// x is the column and y the row in pauseMenuGrid. Opening the menu resets it to (0, 0).
	/// </summary>
	Point pauseMenuSelectorPosition;
	int menuSelectedIndex = 0;

	private string GetCurrentPauseMenuSelection () {
		return pauseMenuGrid [pauseMenuSelectorPosition.y, pauseMenuSelectorPosition.x];
	}

	/// <summary>
	/// Steps in the given direction with wrap-around until it reaches a non-empty cell whose button
	/// is visible. Moving right from sound_select lands on "&lt;", which points back, so the
	/// selection stays on sound_select. A zero step returns the current cell.
	/// </summary>
	private string MoveInPauseMenuGrid (Point positionIncrease) {
		bool selectionAvailable = false;
		string selection = null;

		if (positionIncrease.x == 0 && positionIncrease.y == 0) {
			return GetCurrentPauseMenuSelection();
		} else  {
			while (!selectionAvailable) {
				pauseMenuSelectorPosition = pauseMenuSelectorPosition + positionIncrease;

				if (pauseMenuSelectorPosition.y < 0) {
					pauseMenuSelectorPosition.y = pauseMenuGrid.GetUpperBound(0);
				} 
				if (pauseMenuSelectorPosition.y > pauseMenuGrid.GetUpperBound(0)) {
					pauseMenuSelectorPosition.y = 0;
				}

				if (pauseMenuSelectorPosition.x < 0) {
					pauseMenuSelectorPosition.x = pauseMenuGrid.GetUpperBound(1);
				}
				if (pauseMenuSelectorPosition.x > pauseMenuGrid.GetUpperBound(1)) {
					pauseMenuSelectorPosition.x = 0;
				}

				selection = GetCurrentPauseMenuSelection();
				if (selection == "<") {
					pauseMenuSelectorPosition.x --;
					selection = GetCurrentPauseMenuSelection();
				}
				if (selection == ">") {
					pauseMenuSelectorPosition.x ++;
					selection = GetCurrentPauseMenuSelection();
				}

				if (!string.IsNullOrEmpty(selection) && !parser.GetElement<UIButton>(selection).hidden) {
					selectionAvailable = true;
				}
			}
		} 
		
		return selection;
	}

	int selectedTrack = 0;

	/// <summary>
	/// Drives a one-dimensional menu. Taps 0/1, or 2/3 when horizontal, move the index with
	/// wrap-around. The highlight and activation use the selection read before the move, so the
	/// moved highlight appears the next frame.
	/// </summary>
	private void MenuControlsUpate (string[] menu, bool horizontal) {
		
		if (controllerSelector == null) {
			SetupControllerSelector();
		} else if (controllerSelector.hidden && !confirmationVisible) {
			controllerSelector.hidden = false;
		}

		string currentSelection = menu[menuSelectedIndex];

		Controller player = Controller.player;

		if (player.GetTap (horizontal ? 2 : 0)) {
			menuSelectedIndex --;
			if (menuSelectedIndex < 0) {
				menuSelectedIndex = menu.Length - 1;
			}
		}
		
		if (player.GetTap (horizontal ? 3 : 1)) {
			menuSelectedIndex ++;
			if (menuSelectedIndex >= menu.Length) {
				menuSelectedIndex = 0;
			}
		}
		
		UIButton button = parser.GetElement<UIButton> (currentSelection);
		controllerSelector.position = button.position + new Vector3(0, 0, 1);
		controllerSelector.setSize(button.width, button.height);
		
		// ActivateButton only reads a state button's state, so the controller flips it here first,
		// just as a touch would.
		if (player.GetButtonUp(0)) {
			if (confirmationVisible) {
				ActivateButton ("confirmation_ok");
			} else if (currentSelection.Contains("select")) {
				UIStateButton stateButton = parser.GetElement<UIStateButton> (currentSelection);
				
				bool state = (stateButton.state == 1) ? false : true;
				stateButton.state = state ? 1 : 0;
			}
			
			ActivateButton(currentSelection);
		}
		if (player.GetButtonUp (1) && confirmationVisible) {
			ActivateButton ("confirmation_cancel");
		}


	}

	bool dontShowControllerSelector = false;
	/// <summary>
	/// Top-level grid navigation runs only when no submenu, confirmation or achievement list is
	/// showing. A/confirm and B/back work in all of those cases.
	/// </summary>
	private void PauseMenuControlsUpdate () {
		if (animatingMenu) {
			return;
		}

		Controller player = Controller.player;

		string currentSelection = GetCurrentPauseMenuSelection ();
		
		if (!subMenuVisible && !confirmationVisible && !achievementsUIOpen) {

			if (player.GetTap (0)) {
				currentSelection = MoveInPauseMenuGrid (new Point (0, -1));
			} 

			if (player.GetTap (1)) {
				currentSelection = MoveInPauseMenuGrid(new Point(0, 1));
			} 
			
			if (player.GetTap (2)) {
				currentSelection = MoveInPauseMenuGrid(new Point(-1, 0));
			} 
			
			if (player.GetTap (3)) {
				currentSelection = MoveInPauseMenuGrid(new Point(1, 0));
			} 

			UIButton button = parser.GetElement<UIButton> (currentSelection);

			// After return_to_map, dontShowControllerSelector keeps the highlight from
			// reappearing.
			if (controllerSelector != null) {
				if (controllerSelector.hidden && ! dontShowControllerSelector) {
					controllerSelector.hidden = false;
				}
				controllerSelector.position = button.position + new Vector3(0, 0, 1);
				controllerSelector.setSize(button.width, button.height);
			} else {
				SetupControllerSelector();
			}
		}

		if (player.GetButtonUp(0)) {
			if (confirmationVisible) {
				ActivateButton ("confirmation_ok");
			} else {
				if (currentSelection.Contains("select")) {
					UIStateButton stateButton = parser.GetElement<UIStateButton> (currentSelection);
					
					bool state = (stateButton.state == 1) ? false : true;
					stateButton.state = state ? 1 : 0;
				}
				
				ActivateButton(currentSelection);
			}
		}
		
		if (player.GetButtonUp(1)) {
			HandlePauseMenuBack ();
		}
	}

	/// <summary>
	/// Back closes the innermost layer: a submenu first, then a confirmation dialog, and otherwise
	/// the pause menu itself.
	/// </summary>
	private void HandlePauseMenuBack () {
		if (subMenuVisible) {
			ActivateButton("submenu_back");
		} else {
			if (confirmationVisible) {
				ActivateButton ("confirmation_cancel");
			} else {
				StartCoroutine(SetPauseMenu (false));
			}
		}
	}
	
	/// <summary>
	/// Up/down taps cycle the selected track with wrap-around. Buttons 4 and 6 take back or buy a
	/// step on that track. Face buttons 0, 1 and 3 accept, cancel or toggle help. The highlight is
	/// repositioned only on frames without a face-button press.
	/// </summary>
	private void UpgradeMenuControlsUpdate () {
		Controller player = Controller.player;
		if (player.GetTap (0)) {
			selectedTrack --;
			if (selectedTrack < 0) {
				selectedTrack = tracks.Length - 1;
			}
		}
		
		if (player.GetTap (1)) {
			selectedTrack ++;
			if (selectedTrack > tracks.Length - 1) {
				selectedTrack = 0;
			}
		}

		if (player.GetButtonUp(4)) {
			ActivateButton("degrade_" + tracks[selectedTrack]);
			UpdateControllerButtonStates ();
		}
		if (player.GetButtonUp(6)) {
			ActivateButton("upgrade_" + tracks[selectedTrack]);
			UpdateControllerButtonStates ();
		}
		if (player.GetButtonUp (0)) {
			ActivateButton("accept_upgrades");
		} else if (player.GetButtonUp(1)) {
			ActivateButton("close_upgrades");
		} else if (player.GetButtonUp (3)) {
			if (subMenuVisible) {
				ActivateButton ("submenu_back_help");
			} else {
				ActivateButton ("help");
			}

		} else {
			UpdateTrackSelector ();
		}
		
	}

	/// <summary>
	/// Shoulder hints appear only beside plus/minus buttons that are enabled. The highlight snaps
	/// to the selected track's start sprite. Nothing moves while the help page is open.
	/// </summary>
	private void UpdateTrackSelector () {
		UISprite start = parser.GetElement<UISprite>("upgrade_start_" + tracks[selectedTrack]);
		UIButton upButton = parser.GetElement<UIButton> ("upgrade_" + tracks[selectedTrack]);
		UIButton downButton = parser.GetElement<UIButton> ("degrade_" + tracks[selectedTrack]);

		if (!subMenuVisible) {

			if (rightShoulderSprite == null) {
				SetupUpgradeMenuControllerSprites();
			}

			if (!upButton.disabled) {
				rightShoulderSprite.hidden = false;
				Vector3 position = upButton.position + new Vector3(upButton.width * shoulderButtonSpriteOffset.x, upButton.height * shoulderButtonSpriteOffset.y, 0);
				position.z = -5;
				rightShoulderSprite.position = position;
			} else {
				rightShoulderSprite.hidden = true;
			}

			if (!downButton.disabled) {
				leftShoulderSprite.hidden = false;
				Vector3 position = downButton.position + new Vector3(downButton.width * shoulderButtonSpriteOffset.x, downButton.height * shoulderButtonSpriteOffset.y, 0);
				position.z = -5;
				leftShoulderSprite.position = position;
			} else {
				leftShoulderSprite.hidden = true;
			}

		
			if (controllerSelector == null) {
				SetupControllerSelector();
			} else if (controllerSelector.hidden) {
				controllerSelector.hidden = false;
			}


			controllerSelector.position = start.position;
		}
	}
	
	/// <summary>
	/// Runs after all Update calls, so this frame's readers see the stick's action before
	/// ConsumeAction. With autofire on, the action is left as is.
	/// </summary>
	private void LateUpdate () {
		if (!autofire && uiJoystic != null) {
			uiJoystic.ConsumeAction();
		}
	}
	
	#region JourneyMeter

	UISprite[] journeyMeterSprites;
	Vector3[] journeyMeterPositions;
	string[] journeyMeterSpriteNames;
	bool journeyMeterVisible;
	
	public Vector3 castleOffset = new Vector3(.15f, .4f, 0);
	public Vector3 skullOffset = new Vector3(.15f, .4f, 0);
	public Vector3 silverOffset = new Vector3(.15f, .4f, 0);
	public Vector3 goldenOffset = new Vector3(.15f, .4f, 0);
	public Vector3 waypointOffset	= new Vector3(.15f, .4f, 0);
	
	public int journeyMeterSmallSpacing = 1;
	public int journeyMeterLargeSpacing = 1;
	
	public int journeyMeterSmallHeight;

	public float journeyMeterHeight = .15f;

	/// <summary>
	/// fireplaces maps a waypoint room index to its fire icon. bottom is the lowest y reached by
	/// any pop icon, and SlideInJourneyMeter uses it as the off-screen start.
	/// </summary>
	Dictionary<int, UISprite> fireplaces;
	int bottom;
	UISprite animatingJourneyMeterSprite;
	int animatingJourneyMeterIndex;
	Vector3 animatingJourneyMeterSpritePosition;
	
	/// <summary>
	/// Builds rooms + 1 pieces: a left cap with the castle at index 0, a right cap with the chest
	/// or skull at index rooms, a large piece with a fire icon for each waypoint, and small pieces
	/// elsewhere. With 5 rooms and a waypoint at 3: left, small, small, large, small, right.
	/// </summary>
	public void CreateJourneyMeter (Adventure adventure) {
		
		if (journeyMeterSprites != null) {
			foreach (UISprite sprite in journeyMeterSprites) {
				sprite.destroy();
			}
		}
		fireplaces = new Dictionary<int, UISprite>();
		
		int numberOfRooms = adventure.rooms + 1;
		int leftWidth = (int)(UIToolkit.instances["Ingame"].textureInfoForFilename("ui_journey_large_left.png").frame.width * UI.instance.customScale); 
		int smallWidth = (int)(UIToolkit.instances["Ingame"].textureInfoForFilename("ui_journey_small_grey.png").frame.width * UI.instance.customScale);
		int largeWidth = (int)(UIToolkit.instances["Ingame"].textureInfoForFilename("ui_journey_large_center_grey.png").frame.width * UI.instance.customScale);
		int rightWidth = (int)(UIToolkit.instances["Ingame"].textureInfoForFilename("ui_journey_large_right_grey.png").frame.width * UI.instance.customScale);
		
		int smallSpacing = journeyMeterSmallSpacing;
		int largeSpacing = journeyMeterLargeSpacing;
		
		float scale = UI.instance.scale * UI.instance.customScale;
		smallSpacing = (int)(smallSpacing * scale);
		largeSpacing = (int)(largeSpacing * scale);

		int smallRooms = adventure.rooms;
		int largeRooms = 0;
		if (adventure.waypointCount > 0) {
			smallRooms -= adventure.waypointCount;
			largeRooms = adventure.waypointCount;
		}
		// The total width is used only to centre the row on the screen.
		int journeyWidth = leftWidth + largeSpacing + (rightWidth + largeSpacing) + smallRooms * smallWidth + largeRooms * largeWidth + (smallRooms - largeRooms - 1) * smallSpacing + largeRooms * largeSpacing;
		
		int start = Screen.width / 2 - journeyWidth / 2;
		
		journeyMeterSprites = new UISprite[numberOfRooms];
		journeyMeterSpriteNames = new string[numberOfRooms];
		journeyMeterPositions = new Vector3[numberOfRooms];
		
		int x = start;
		for (int i = 0; i < numberOfRooms; ++i) {
			Vector3 pos = new Vector3 (x, -Screen.height + Screen.height * journeyMeterHeight, 0);
			float offset = 0;
			int height = 0;
			
			string spriteName;
			string PopOff = null;
			Vector3 popOffset = Vector3.zero;
			bool waypoint = false;
			if (i == 0) {
				spriteName = "ui_journey_large_left.png";
				journeyMeterSpriteNames[i] = "ui_journey_large_left";
				PopOff = "ui_journey_castle.png";
				popOffset = castleOffset;
				offset = largeSpacing;
			} else if (i == adventure.rooms) {
				spriteName = "ui_journey_large_right_grey.png";
				journeyMeterSpriteNames[i] = "ui_journey_large_right";
				switch (adventure.chestType) {
				case ChestType.Silver:
					PopOff = "ui_journey_silver.png";
					popOffset = silverOffset;
					break;
				case ChestType.Golden:
					PopOff = "ui_journey_golden.png";
					popOffset = goldenOffset;
					break;
				default:
					PopOff = "ui_journey_skull_large.png";
					popOffset = skullOffset;
					break;
				}
				offset = largeSpacing;
			} else if (adventure.IsWaypointLevel(i)) {
				spriteName = "ui_journey_large_center_grey.png";
				journeyMeterSpriteNames[i] = "ui_journey_large_center";
				PopOff = "ui_journey_waypoint.png";
				popOffset = waypointOffset;
				waypoint = true;
				offset = largeSpacing;
			} else {
				spriteName = "ui_journey_small_grey.png";
				journeyMeterSpriteNames[i] = "ui_journey_small";
				int next = i + 1;
				// A small piece followed by the right cap or a waypoint gets the large gap, so
				// large pieces get extra room on both sides.
				if (next == adventure.rooms || adventure.IsWaypointLevel(next)) {
					offset = largeSpacing;
				} else {
					offset = smallSpacing;
				}
				height = (int)(journeyMeterSmallHeight * scale);
			}
			
			UISprite room = CreateSprite("Ingame", spriteName, 0);
			room.position = pos + new Vector3(0, height, 0);
			journeyMeterSprites[i] = room;
			journeyMeterPositions[i] = room.position;
			
			// The last piece does not advance x, since nothing follows it.
			if (i < numberOfRooms - 1) {
				x += (int)room.width + (int)offset;
			}
			
			
			if (PopOff != null) {
				UISprite popSprite = CreateSprite("Ingame", PopOff, -1);
				popSprite.position = pos + popOffset * scale;
				popSprite.ParentTo(room);
				
				if (waypoint) {
					fireplaces.Add(i, popSprite);
				}
				
				// Works out how far the pop icon hangs below its piece and keeps the lowest such
				// point. The slide-in then starts everything fully off-screen.
				int parentHeight = (int)room.height;
				int spriteOffset = parentHeight - (int)popOffset.y; 
				int extraBottom = (int)popSprite.height - spriteOffset;
				int popBottom = -Screen.height - extraBottom;
				if (popBottom < bottom) {
					bottom = popBottom;
				}
			}
		}

		// Pieces stay hidden until SetJourneyMeterVisible(true) slides them in.
		foreach (UISprite sprite in journeyMeterSprites) {
			sprite.hidden = true;
		}
	}
	
	public void SetJourneyMeterVisible (bool visible) {
		// Repeated requests for the same state start no new slide.
		if (journeyMeterVisible != visible) {
			journeyMeterVisible = visible;
			StartCoroutine (SlideInJourneyMeter (visible));
		}
	}
	
	/// <summary>
	/// Each piece slides for 0.5 s between bottom and its stored position, starting 0.02 s after
	/// the previous one. On slide-out the pieces are hidden after a further 1.5 s.
	/// </summary>
	private IEnumerator SlideInJourneyMeter (bool slideIn) {
		if (journeyMeterSprites == null)
			yield break;
		
		for (int i = 0; i < journeyMeterSprites.Length; ++i) {
			UISprite sprite = journeyMeterSprites[i];
			if (slideIn) {
				sprite.hidden = false;
			}
			Vector3 start = journeyMeterPositions[i];
			start.y = bottom;
			Vector3 end = journeyMeterPositions[i];
			if (slideIn) {
				sprite.positionFromTo(.5f, start, end, Easing.Linear.easeIn);
			} else {
				sprite.positionFromTo(.5f, end, start, Easing.Linear.easeIn);
			}
			
			yield return new WaitForSeconds(.02f);
		}
		if (! slideIn) {
			yield return new WaitForSeconds(1.5f);

			foreach (UISprite sprite in journeyMeterSprites) {
				sprite.hidden = true;
			}
		}
	}
	
	/// <summary>
	/// Index 0 (the castle cap) is never changed. Pieces before level show their normal image and
	/// light any fire, the piece at level gets "_active", and later ones turn grey. Only a small
	/// active piece bobs, and the previously bobbing piece is snapped back to its stored position.
	/// </summary>
	public void UpdateJourneyMeter (int level) {
		if (journeyMeterSprites == null) {
			return;
		}
		for (int i = 1; i < journeyMeterSprites.Length; ++i) {
			UISprite sprite = journeyMeterSprites[i];
			if (i == level) {
				sprite.setSpriteImage(journeyMeterSpriteNames[i] + "_active.png");
				if (animatingJourneyMeterSprite != null) {
					animatingJourneyMeterSprite.position = journeyMeterPositions[animatingJourneyMeterIndex];
				}
				
				if (journeyMeterSpriteNames[i].Contains("small")) {
					animatingJourneyMeterSprite = sprite;
					animatingJourneyMeterIndex = i;
					animatingJourneyMeterSpritePosition = sprite.position;
				} else {
					animatingJourneyMeterSprite = null;
				}
				
			} else if (i < level) {
				sprite.setSpriteImage(journeyMeterSpriteNames[i] + ".png");
				if (fireplaces.ContainsKey(i)) {
					LightFireplace(i);
				}
			} else {
				sprite.setSpriteImage(journeyMeterSpriteNames[i] + "_grey.png");
			}
		}
	}
	
	public void LightFireplace (int level) {
		// level must be a waypoint index recorded in fireplaces.
		fireplaces[level].setSpriteImage("ui_journey_waypoint_active.png");
	}
	
	#endregion

	#region ShowBigFloater & RemakeWorldUI

	public AnimationCurve fanfarePopIn;
	public GameObject fanfareEffect;
	public Vector3 fanfareEffectOffset;
	public float fanfarePopInSpeed = .5f;

	public AnimationCurve fanfarePartCurve;
	
	public void RemakeWorldUI (float duration) {
		StartCoroutine (_RemakeWorldUI(duration));
	}

	UISprite pauseMenuBG;

	/// <summary>
	/// The text wrap is 500 units adjusted for UI scaling. The particle effect is placed at the
	/// horizontal centre, 30% down the screen, before the pop-in moves it with the banner.
	/// </summary>
	public void ShowBigFloater (string text) {
		UITextInstance textElement = parser.GetElement<UITextInstance> ("center_text");
		UISprite fanfareRoot = parser.GetElement<UISprite> ("fanfare_base");
		fanfareRoot.hidden = false;
		textElement.wrapWidth = 500 / (UI.instance.scale * UI.instance.customScale);
		textElement.text = text;
		
		
		GameObject effect = (GameObject)Instantiate (fanfareEffect);
		effect.layer = LayerMask.NameToLayer ("UI");
		effect.transform.position = new Vector3 (Screen.width / 2, -Screen.height * .3f, 30);
		StartCoroutine (PopInFanfare(fanfareRoot, textElement, true, effect));
	}
	
	/// <summary>
	/// Pop-in slides the banner from y = its own height (above the top edge) to its laid-out spot
	/// along the curve, with the effect following. After 2 s the routine restarts itself in fade
	/// mode, which runs the curve backwards on alpha over 2 s, then hides the banner and destroys
	/// the effect.
	/// </summary>
	private IEnumerator PopInFanfare (UISprite root, UITextInstance centerText, bool popIn, GameObject effect) {
		Color rootColor = root.color;
		Color textColor = centerText.color;
		
		Vector3 target = root.position;
		Vector3 start = new Vector3(root.position.x, root.height, root.position.z);
		
		Vector3 effectOffset = new Vector3 (fanfareEffectOffset.x * root.width, fanfareEffectOffset.y * root.height, fanfareEffectOffset.z);
		
		float t = 0;
		while (t < 1) {
			float scale = 0;
			
			if (! popIn) {
				scale = fanfarePopIn.Evaluate(1 - t);
				rootColor.a = scale;
				textColor.a = scale;
				root.color = rootColor;
				centerText.setColorForAllLetters(textColor);
			} else {
				float y = start.y + (target.y - start.y) * fanfarePopIn.Evaluate(t);
				root.position = new Vector3(start.x, y, start.z);
				effect.transform.position = root.position + effectOffset;
			}
			yield return null;
			t += Time.deltaTime * (popIn ? fanfarePopInSpeed : .5f);
		}
		
		if (popIn) {
			rootColor.a = 1;
			textColor.a = 1;
			root.color = rootColor;
			centerText.color = textColor;
			root.position = target;
			
		}
		
		if (popIn) {
			effect.GetComponent<ParticleSystem>().Stop();
			yield return new WaitForSeconds(2);
			StartCoroutine(PopInFanfare(root, centerText, false, effect));
		} else {
			root.hidden = true;
			Destroy (effect);
		}
	}
	
	/// <summary>
	/// Moves the text in from the left edge to the centre, holds it, then sends it off the right
	/// edge.
	/// </summary>
	private IEnumerator SlideText (UITextInstance text) {
		Vector3 start = new Vector3(-text.width / 2, text.position.y, 0);
		Vector3 center = new Vector3(Screen.width / 2, text.position.y, 0);
		Vector3 end = new Vector3(Screen.width + text.width / 2, text.position.y, 0);
		
		text.positionFromTo(.5f, start, center, Easing.Circular.easeIn);
		yield return new WaitForSeconds(.5f);
		text.positionTo(.5f, center, Easing.Elastic.easeIn);
		yield return new WaitForSeconds(1.5f);
		text.positionTo(.5f, end, Easing.Circular.easeIn);
	}
	
	/// <summary>
	/// Blinks the world_remake group every 0.5 s and jitters the camera by up to 0.01 units for
	/// duration seconds, then restores the camera position.
	/// </summary>
	private IEnumerator _RemakeWorldUI (float duration) {
		float flashCounter = 0;
		bool flash = true;

		Vector3 camPos = mainCamera.position;
		parser.GetElement<UITextInstance> ("center_text").text = "BUILDING ADVENTURE:\n" + CurrentGameData.instance.currentAdventure.name.ToUpper();
		
		UITextInstance centerText = parser.GetElement<UITextInstance> ("center_text");
		
		
		centerText.position = new Vector3(Screen.width / 2, centerText.position.y, 0);	
		
		float t = 0;
		while (t < duration) {
			flashCounter += Time.deltaTime;
			if (flashCounter > .5f) {
				flashCounter = 0;
				flash = ! flash;
			}
			mainCamera.position = camPos + UnityEngine.Random.insideUnitSphere * 0.01f;
			
			SetVisible("world_remake", flash);
			yield return null;
			t += Time.deltaTime;
		}
		mainCamera.position = camPos;
		
		SetVisible("world_remake", false);
	}
	#endregion
	
	/// <summary>
	/// An achievement popup and its effect are hidden while the backdrop is up and reappear when it
	/// closes. The backdrop is a full-screen blank sprite at 30% alpha, created on first use.
	/// </summary>
	private void SetPauseMenuBG (bool open) {
		if (showingAchievement) {
			SetVisible ("achievement_popup", ! open);
			if (achievementEffectObject != null) {
				achievementEffectObject.SetActive(!open);
			}
		}
		if (pauseMenuBG == null && open) {
			pauseMenuBG = new UISprite(new Rect(0, 0, Screen.width, Screen.height), 5, UIToolkit.instances["MenuGUI"].textureInfoForFilename("ui_blank.png").uvRect);
			UIToolkit.instances["MenuGUI"].addSprite(pauseMenuBG);
			Color currentColor = pauseMenuBG.color;
			currentColor.a = 0.3f;
			pauseMenuBG.color = currentColor;
			UIToolkit.instances["MenuGUI"].sort();
		} else if (pauseMenuBG != null){
			pauseMenuBG.hidden = !open;
		}
	}
	
	private void TogglePlatformSpecificButtons () {
		parser.GetElement<UIButton>("exit_game").hidden = false;
	}
	
	/// <summary>
	/// return_to_map appears only inside a random level, and the debug button only in debug builds.
	/// With a controller connected, the floating-controls option is hidden and the highlight shown.
	/// </summary>
	private void PauseMenuSetVisible () {
		parser.GetElement<UIButton>("return_to_map").hidden = RandomTilemap.instance == null;
		parser.GetElement<UIButton>("debug_button").hidden = ! UnityEngine.Debug.isDebugBuild;
		TogglePlatformSpecificButtons ();
		HideControllerButtonSprites ();
		if (controllersConnected) {
			parser.GetElement<UIStateButton>("floating_select").hidden = true;
			parser.GetElement<UITextInstance>("floating_label").hidden = true;
			if (controllerSelector != null) {
				controllerSelector.hidden = false;
			}
		}
	}
	
	/// <summary>
	/// Refused while the layout is unparsed, during the intro camera, when already open, while
	/// another menu is open or animating, or when there is no living player. animatingMenu blocks
	/// re-entry until the routine finishes.
	/// </summary>
	public IEnumerator SetPauseMenu (bool open, bool quick = false, bool fadeIngameGUI = true)
	{
		if (!uiParsed || menuCamera.gameObject.activeSelf || (open && paused) || animatingMenu || worldMapOpen || upgradeMenuOpen || endingScreenOpen || player == null || player.isDead) {
			yield break;
		}	
		acceptInput = !open;
		animatingMenu = true;
		SetPauseMenuBG(open);
		MusicPlayer.muted = open;
		
		SetVisible("pause_menu", open);
		if (open) {
			TogglePlatformSpecificButtons ();
			_acceptButtons = true;
			SetupControllerSelector ();
			pauseMenuSelectorPosition = new Point(0, 0);

			logo.SetActive(false);
			paused = true;
			PauseMenuSetVisible ();
			UIToolkit.instances["Ingame"].renderer.enabled = false;
			SetVisible ("boss", false);
			SetVisible ("build_indicator", false);
			
			// Stopping time freezes gameplay. The menu itself keeps working because FadeGUI is not
			// used while opening.
			Time.timeScale = 0;
		} else {
			HideControllerButtonSprites ();
			if (EpicBoss.exists || EpicData.epicInstance.GetCurrentQuestName().Contains("Gate")) {
				SetVisible ("boss", true);
			}
			
			// Time scale is restored before the HUD fade, since FadeGUI advances on scaled delta
			// time. paused stays true through the fade, so OnUpdate keeps skipping gameplay until
			// it ends.
			Time.timeScale = 1;
			if (fadeIngameGUI) {
				yield return StartCoroutine (FadeGUI ("Ingame", false, 3));
			}
			paused = false;
		}
		
		animatingMenu = false;
	}

	/// <summary>
	/// Open-menu flags combined by menusOpen and checked by SetPauseMenu. animatingMenu guards
	/// every open and close transition.
	/// </summary>
	bool animatingMenu;
	bool upgradeMenuOpen;
	bool endingScreenOpen;
	bool notificationOpen;
	bool worldMapOpen;

	//WorldMap

	UISprite worldMap;
	UISprite worldMapRight;
	int currentArea;
	UISprite cloudTop;
	UISprite cloudBottom;
	float maxX;
	UISprite leftArrow;
	UISprite rightArrow;
	int[] keysFound;
	UIButton mapPlayButton;
	UIButton mapBack;
	UISprite filler;
	UISprite difficultyDialog;
	string lastCompleted;
	Vector2 irisPosition;
	bool animateSelector;
	public GameObject castleCompletedEffect;
	bool fanfarePlaying;
	public Vector2 playerCastleIrisOffset;
	Dictionary<AdventureInfo, UISprite[]> gateLocks;
	public Vector3 lockOffset;
	Dictionary<AdventureInfo, UISprite> keys;
	UISprite nextCastleMarker;
	AdventureInfo nextCastle;
	public Vector3 nextCastleMarkerOffset;
	public AnimationCurve chestLocationAppear;
	UISprite selector;
	float difference;
	float kbDifference;
	AdventureInfo selected;
	AdventureInfo lastSelected;
	public AnimationCurve worldMapSelectorScaleCurveX;
	public AnimationCurve worldMapSelectorScaleCurveY;
	public WorldMapSelectorOffset[] worldmapSelectorOffsets;
	Dictionary<AdventureType, WorldMapSelectorOffset> selectorOffsets;
	float kbScroll;
	bool enableKbScroll;
	public Vector3 playerCastleSelectorOffset;
	public Rect playerCastle;
	Dictionary<GameCharacter, UITextInstance> dialogueLines;
	bool moved;
	bool controllerButtonSpritesSetup;

	public float cloudOffsetX = -100f;
	int locksPerGate = 1;
	int maxArea = 4;
	/// <summary>
	/// Mouse x at the last drag frame, or -1 while no drag is in progress.
	/// </summary>
	float startPosition = -1f;
	/// <summary>
	/// -2 means nothing has been chosen since startup, -1 means the home castle, and 0 or more
	/// indexes mapAdventures. ShowWorldMapCo turns -2 into -1.
	/// </summary>
	int selectedIndex = -2;
	public float worldMapSelectorPopInTime = 0.25f;
	public float worldMapSelectorFadeTime = 0.25f;
	public Vector3 playerCastleSelectorScale = Vector3.one;

	/// <summary>
	/// Per adventure type, the offsets and scale used for the selector, lock, glow, marker and iris
	/// on the world map. Assigned in the inspector.
	/// </summary>
	[Serializable]
	public class WorldMapSelectorOffset {
		public AdventureType type;
		public Vector3 offset;
		public Vector3 scale;
		public Vector3 keyOffset;
		public Vector3 glowOffset;
		public Vector3 markerOffset;
		public Vector2 irisOffset;
	}

	/// <summary>
	/// Null stands for the home castle, shown as "Home" with difficulty 0. Skulls 1 to 5 light up
	/// to the difficulty, so 3 gives three active and two inactive.
	/// </summary>
	private void UpdateLocationInfo (AdventureInfo info) {
		difficultyDialog.hidden = false;
		string locationName = info != null ? info.locationName : "Home";
		int difficulty = info != null ? info.difficulty : 0;
		parser.GetElement<UITextInstance> ("location_info_text").text = Strings.Get (locationName);
		for (int i = 1; i < 6; i++) {
			UISprite skull = parser.GetElement<UISprite> ("location_info_difficulty_" + i);
			if (i <= difficulty) {
				skull.setSpriteImage ("ui_skull_active.png");
			} else {
				skull.setSpriteImage ("ui_skull_inactive.png");
			}
		}
	}

	/// <summary>
	/// Linear search by adventure name; returns null when nothing matches.
	/// </summary>
	private AdventureInfo GetLocation (string name) {
		foreach (AdventureInfo info in mapAdventures) {
			if (info.adventureName == name) {
				return info;
			}
		}
		return null;
	}

	/// <summary>
	/// Plays the completion effect over the icon for two seconds and swaps in the completed image
	/// (or the open gate) after 0.5 s. fanfarePlaying makes HideWorldMap wait until it ends.
	/// </summary>
	private IEnumerator CastleCompletedFanfare (AdventureInfo location) {
		if (location != null) {
			fanfarePlaying = true;
			string finalImage;
			if (location.type != AdventureType.Gate && location.type != AdventureType.EndBoss) {
				finalImage = location.sprite.filename.Replace (".png", string.Empty) + "_completed.png";
			} else {
				finalImage = "ui_gate_open.png";
			}
			GameObject effect = (GameObject)Instantiate (castleCompletedEffect);
			effect.layer = LayerMask.NameToLayer ("UI");
			bool imageChanged = false;
			float t = 0;
			while (t < 2) {
				if (location != null && location.sprite != null) {
					Vector3 pos = location.sprite.position + new Vector3 (selectorOffsets[location.type].irisOffset.x * UI.instance.scale * UI.instance.customScale, -(location.sprite.height + selectorOffsets[location.type].irisOffset.y * UI.instance.scale * UI.instance.customScale), 0);
					if (t > .5f && !imageChanged) {
						location.sprite.setSpriteImage (finalImage);
						imageChanged = true;
					}
					pos.z = -4;
					effect.transform.position = pos;
				}
				yield return null;
				t += Time.deltaTime;
			}
			fanfarePlaying = false;
		}
		yield return null;
	}

	public void ShowWorldMap () {
		StartCoroutine (ShowWorldMapCo ());
	}

	/// <summary>
	/// Does nothing unless the recording feature is enabled or the game runs in the editor. It
	/// reaches the layout through the UIBase singleton because it is static.
	/// </summary>
	public static void SetRecordingButtonVisible (bool visible, Dictionary<string, object> metadata = null) {
		if (EpicSettings.EnableEveryplay || Application.isEditor) {
			UIParser uiParser = (UIBase.instance as GameUI).parser;
			Debug.Log ("Set recording button: " + visible);
			UIButton button = uiParser.GetElement<UIButton> ("send_recording");
			button.hidden = !visible;
		}
	}

	/// <summary>
	/// Places clouds at the x coordinate of the first locked area and limits scrolling so the map
	/// ends at the clouds' right edge. With a 1000 screen, clouds at 1500 and a 300 cloud width,
	/// maxX is -800. Once every area is open, the limit is the full width of both map halves.
	/// </summary>
	private void CreateClouds () {
		if (currentArea < EpicWorldMap.instance.areaXCoordinates.Length) {
			cloudTop = CreateSprite ("WorldMapGUI", "ui_clouds_top.png", -4);
			cloudBottom = CreateSprite ("WorldMapGUI", "ui_clouds_bottom.png", -4);
			float x = (EpicWorldMap.instance.areaXCoordinates[currentArea] + cloudOffsetX) * worldMap.scale.x * UI.instance.scale * UI.instance.customScale;
			Vector3 topPosition = new Vector3 (x, 0, -4);
			Vector3 bottomPosition = new Vector3 (x, cloudTop.height, -4);
			cloudTop.position = topPosition;
			cloudBottom.position = bottomPosition;
			maxX = Screen.width - x - cloudTop.width * worldMap.scale.x;
			if (maxX > 0) {
				maxX = 0;
			}
			cloudTop.scale = worldMap.scale;
			cloudBottom.scale = worldMap.scale;
		} else {
			maxX = Screen.width - (worldMap.width + worldMapRight.width);
		}
	}

	/// <summary>
	/// Scales both map halves uniformly so the left half fills the screen height: a 768-high image
	/// on a 1536-high screen gets scale 2. The home castle rect is converted into screen units with
	/// the same factors.
	/// </summary>
	private float CreateWorldMapSprites () {
		worldMap = CreateSprite ("WorldMapGUI", "ui_world_leftside.png", 0);
		worldMapRight = CreateSprite ("WorldMapGUI", "ui_world_rightside.png", 0);
		float yScale = Screen.height / worldMap.height;
		worldMap.scale = new Vector3 (yScale, yScale, 1);
		worldMapRight.scale = new Vector3 (yScale, yScale, 1);

		selector = CreateSprite ("WorldMapGUI", "ui_selection_marker.png", -1);
		selector.scale = worldMap.scale;
		selector.centerize ();
		selector.hidden = true;

		leftArrow = CreateSprite ("WorldMapGUI", "ui_arrow_left.png", -5);
		leftArrow.position = new Vector3 (0, -Screen.height / 2 + leftArrow.height / 2, -5);
		rightArrow = CreateSprite ("WorldMapGUI", "ui_arrow_right.png", -5);
		rightArrow.position = new Vector3 (Screen.width - rightArrow.width, -Screen.height / 2 + rightArrow.height / 2, -5);

		float castleScale = UI.instance.scale * yScale * UI.instance.customScale;
		playerCastle.x *= castleScale;
		playerCastle.y *= castleScale;
		playerCastle.width *= castleScale;
		playerCastle.height *= castleScale;
		return yScale;
	}

	private void SetupWorldMapButtons () {
		SetupButton ("map_back", "WorldMapGUI");
		SetupButton ("map_play", "WorldMapGUI");
		mapPlayButton = parser.GetElement<UIButton> ("map_play");
		mapPlayButton.position += new Vector3 (0, 0, 0);
		mapBack = parser.GetElement<UIButton> ("map_back");
	}

	/// <summary>
	/// Opens the iris on a remembered point (the screen centre if none) or on the home castle.
	/// </summary>
	private void WorldMapIrisEffect (float yScale, bool playerCastle) {
		if (!playerCastle) {
			if (irisPosition == Vector2.zero) {
				irisPosition = new Vector2 (Screen.width / 2, Screen.height / 2);
			}
			Overlay.IrisEffect (irisPosition, true);
		} else {
			Overlay.IrisEffect (playerCastlePosition * yScale * UI.instance.customScale, true);
		}
	}

	/// <summary>
	/// Builds the lookup from the inspector list; when a type is listed twice, the first entry
	/// wins.
	/// </summary>
	private void SetupSelectorOffsets () {
		if (selectorOffsets == null) {
			selectorOffsets = new Dictionary<AdventureType, WorldMapSelectorOffset> ();
		}
		foreach (WorldMapSelectorOffset selectorOffset in worldmapSelectorOffsets) {
			if (!selectorOffsets.ContainsKey (selectorOffset.type)) {
				selectorOffsets.Add (selectorOffset.type, selectorOffset);
			}
		}
	}

	/// <summary>
	/// Builds the whole map, places it, plays the iris, fanfares and chest spawns in sequence, and
	/// only then accepts buttons. _acceptButtons stays false until about one second after the
	/// controls appear.
	/// </summary>
	public IEnumerator ShowWorldMapCo () {
		worldMapOpen = true;
		_acceptButtons = false;
		uiJoystic.Reset ();
		UIToolkit.instances["WorldMapGUI"].enabled = true;

		float yScale = CreateWorldMapSprites ();

		lastCompleted = CurrentGameData.instance.lastVisitedLocation;
		if (EpicDebugger.debug && !string.IsNullOrEmpty (EpicDebugger.instance.lastCompletedCastle)) {
			lastCompleted = EpicDebugger.instance.lastCompletedCastle;
			CurrentGameData.instance.adventureCompletedForTheFirstTime = true;
		}

		difficultyDialog = parser.GetElement<UISprite> ("location_info_background");
		difficultyDialog.hidden = true;

		SetupSelectorOffsets ();

		UIToolkit.instances["Ingame"].renderer.enabled = false;
		UpgradeData.instance.Start (player as King);

		GenerateAdventureIcons ();
		SetupWorldMapButtons ();
		CreateClouds ();
		UIToolkit.instances["WorldMapGUI"].sort ();

		// Returning from a gate jumps the map straight to it and the iris opens there. Otherwise
		// the map keeps its clamped scroll and the iris opens on the home castle.
		AdventureInfo lastVisited = GetLocation (lastCompleted);
		bool lastVisitedIsGate = lastVisited != null && lastVisited.type == AdventureType.Gate;
		if (lastVisitedIsGate) {
			JumpTo (lastVisited);
		} else {
			PositionWorldMap ();
		}
		UpdateWorldMapIconPositions ();

		if (lastVisitedIsGate) {
			irisPosition = new Vector2 (lastVisited.sprite.frame.x, Screen.height - lastVisited.sprite.frame.y) + selectorOffsets[lastVisited.type].irisOffset * worldMap.scale.x;
		}
		WorldMapIrisEffect (yScale, !lastVisitedIsGate);
		yield return new WaitForSeconds (Overlay.effectDuration);

		// A first-time gate completion plays its fanfare before scrolling to the next castle.
		// Other completions play it afterwards, in parallel with the chest spawns.
		if (CurrentGameData.instance.adventureCompletedForTheFirstTime && lastVisited.type == AdventureType.Gate) {
			if (lastVisited.type != AdventureType.GoldChest && lastVisited.type != AdventureType.SilverChest && lastVisited.type != AdventureType.EndBoss) {
				yield return StartCoroutine (CastleCompletedFanfare (lastVisited));
			}
			CurrentGameData.instance.adventureCompletedForTheFirstTime = false;
		}

		if (nextCastle != null) {
			if (nextCastle.type == AdventureType.Boss || nextCastle.type == AdventureType.Normal || nextCastle.type == AdventureType.Gate || nextCastle.type == AdventureType.EndBoss) {
				yield return StartCoroutine (ScrollTo (nextCastle));
			}
		}

		if (CurrentGameData.instance.adventureCompletedForTheFirstTime && lastVisited.type != AdventureType.Gate) {
			if (lastVisited.type != AdventureType.GoldChest && lastVisited.type != AdventureType.SilverChest && lastVisited.type != AdventureType.EndBoss) {
				StartCoroutine (CastleCompletedFanfare (lastVisited));
			}
			CurrentGameData.instance.adventureCompletedForTheFirstTime = false;
		}

		for (int i = 0; i < mapAdventures.Length; ++i) {
			if (mapAdventures[i] == nextCastle) {
				selectedIndex = i;
				break;
			}
		}
		// Keeps the home castle selected when no next castle was found.
		if (selectedIndex < -1) {
			selectedIndex = -1;
		}

		yield return StartCoroutine (SpawnChestLocations ());

		if (UnityEngine.Debug.isDebugBuild && EpicDebugger.instance.debugControls) {
			StartCoroutine (AIChooseAdventure ());
		}

		SetVisible ("world_map_gui", true);
		mapPlayButton.alphaFromTo (.5f, 0, 1, Easing.Linear.easeIn);
		mapBack.alphaFromTo (.5f, 0, 1, Easing.Linear.easeIn);
		animateSelector = true;

		yield return new WaitForSeconds (.5f);
		SetupWorldMapControllerSprites ();
		yield return new WaitForSeconds (.5f);
		_acceptButtons = true;
	}

	/// <summary>
	/// Records that the glyphs exist so WorldMapControls does not add them again when a controller
	/// connects later.
	/// </summary>
	private void SetupWorldMapControllerSprites () {
		if (controllersConnected) {
			controllerButtonSpritesSetup = true;
		}
		SetupControllerButtonSprite ("WorldMapGUI", mapPlayButton, "a");
		SetupControllerButtonSprite ("WorldMapGUI", mapBack, "b");
	}

	public Vector2 playerCastlePosition {
		get {
			return new Vector2 (playerCastle.x, playerCastle.y) + playerCastleIrisOffset;
		}
	}

	/// <summary>
	/// Debug helper. If upgrades are still affordable it returns home. Otherwise, after a death it
	/// picks up to max random selectable adventures one second apart and starts the last one
	/// picked; without deaths it takes the last selectable one.
	/// </summary>
	private IEnumerator AIChooseAdventure () {
		int max = UnityEngine.Random.Range (1, 5);
		List<int> selectableAdventures = new List<int> ();
		for (int i = 0; i < mapAdventures.Length; ++i) {
			if (mapAdventures[i] != null && mapAdventures[i].selectable) {
				selectableAdventures.Add (i);
			}
		}

		if (!UpgradeData.instance.CanAffordNewUpgradesWith ()) {
			for (int i = 0; i < max && selectableAdventures.Count > 0; ++i) {
				if (EpicDebugControls.deathCount > 0) {
					selectedIndex = selectableAdventures.PopRandomElement ();
				} else {
					selectedIndex = selectableAdventures[selectableAdventures.Count - 1];
					break;
				}
				yield return new WaitForSeconds (1);
			}
			selected = mapAdventures[selectedIndex];
			StartCoroutine (HideWorldMap ());
			EpicData.epicInstance.SetNextAdventureName (selected.adventureName);
		} else {
			StartCoroutine (HideWorldMap (true));
			EpicData.epicInstance.SetNextAdventureName (null);
		}
	}

	/// <summary>
	/// Creates a button from code with the same wiring as SetupButton, taking the disabled frame
	/// from the "normal"→"disabled" file name when the atlas has it.
	/// </summary>
	protected void CreateButton (string name, string atlas, string buttonUpFile, string buttonDownFile, Vector2 position, int depth) {
		UIButton button = UIButton.create (UIToolkit.instances[atlas], buttonUpFile, buttonDownFile, (int)position.x, (int)position.y, depth);
		button.name = name;
		button.depth = depth;
		button.onTouchUpInside += new System.Action<UIButton>(ButtonPressed);

		string filename = buttonUpFile.Replace ("normal", "disabled");
		if (UIToolkit.instances[atlas].hasTexture (filename)) {
			button.disabledUVframe = UIToolkit.instances[atlas].textureInfoForFilename (filename).uvRect;
		}
	}

	/// <summary>
	/// Registers a lock array per gate once; its slots start empty.
	/// </summary>
	private void SetupGate (AdventureInfo gate) {
		if (gateLocks == null) {
			gateLocks = new Dictionary<AdventureInfo, UISprite[]> ();
		}
		if (!gateLocks.ContainsKey (gate)) {
			UISprite[] locks = new UISprite[locksPerGate];
			if (!gate.locked) {
				for (int i = 0; i < locks.Length; ++i) {
					if (locks[i] != null) {
						locks[i].hidden = true;
					}
				}
			}
			gateLocks.Add (gate, locks);
		}
	}

	/// <summary>
	/// Keeps each lock sprite on its gate icon, offset by lockOffset scaled with the map. Open
	/// gates are skipped.
	/// </summary>
	private void UpdateGate (AdventureInfo gate) {
		if (!gate.locked) {
			return;
		}
		UISprite[] locks = gateLocks[gate];
		if (locks != null) {
			for (int i = 0; i < locks.Length; ++i) {
				if (locks[i] != null) {
					locks[i].position = gate.sprite.position + lockOffset * worldMap.scale.x;
				}
			}
		}
	}

	/// <summary>
	/// A gate opens when exactly three castles of its area have been completed. If the gate itself
	/// is completed, currentArea moves to the next area: with keysPerArea[1] == 3 and that gate
	/// done, currentArea becomes 2.
	/// </summary>
	private void UpdateLocks (ThroneRoomData data) {
		foreach (AdventureInfo gate in gateLocks.Keys) {
			if (EpicWorldMap.instance.keysPerArea[gate.area] == 3) {
				gate.locked = false;
				if (data.IsCastleCompleted (gate.adventureName)) {
					currentArea = gate.area + 1;
					gate.completed = true;
				} else {
					gate.completed = false;
				}
				for (int i = 0; i < gateLocks[gate].Length; ++i) {
					if (gateLocks[gate][i] != null) {
						gateLocks[gate][i].hidden = true;
					}
				}
			} else {
				gate.locked = true;
			}
		}
	}

	/// <summary>
	/// Records the castle to point at and creates the arrow sprite once. A later call only changes
	/// the target.
	/// </summary>
	private void CreateMarker (AdventureInfo info, string toolkit = "WorldMapGUI", int depth = -7) {
		nextCastle = info;
		if (nextCastleMarker == null) {
			nextCastleMarker = CreateSprite (toolkit, "epic_map_arrow.png", depth);
			if (worldMap != null) {
				nextCastleMarker.scale = worldMap.scale;
			}
		}
	}

	/// <summary>
	/// Centres the arrow over the home castle rect, following the map's scroll.
	/// </summary>
	private Vector3 markerOnButtonPosition {
		get {
			return new Vector3 (worldMap.position.x + playerCastle.x + playerCastle.width / 2 - nextCastleMarker.width / 2, -playerCastle.y + playerCastle.height / 2, -7);
		}
	}

	public void RemoveThroneRoomUI () {
		RemoveMarker ();
		RemoveBuildIndicator ();
	}

	public void RemoveBuildIndicator () {
		SetVisible ("build_indicator", false);
	}

	public void RemoveMarker () {
		if (nextCastleMarker != null) {
			nextCastleMarker.destroy ();
			nextCastleMarker = null;
		}
	}

	/// <summary>
	/// The arrow bobs by up to a quarter of its height. With a world target, it hovers 0.9 units
	/// above it in screen space, and the arrow is created on the Ingame atlas if needed. Otherwise
	/// it sits over the next castle icon, or over the home castle when there is none.
	/// </summary>
	public void UpdateMarker (Transform target = null) {
		if (nextCastleMarker == null && target != null) {
			CreateMarker (null, "Ingame", 1);
			UIToolkit.instances["Ingame"].sort ();
		}
		if (nextCastleMarker != null) {
			float bounce = Mathf.PingPong (Time.time * 30f, nextCastleMarker.height / 4);
			if (target != null) {
				Vector3 screenPosition = mainCamera.camera.WorldToScreenPoint (target.position + new Vector3 (0, .9f, 0));
				screenPosition.y -= Screen.height;
				screenPosition += new Vector3 (-nextCastleMarker.width / 2, nextCastleMarker.height + bounce, 0);
				screenPosition.z = 1;
				nextCastleMarker.position = screenPosition;
			} else if (nextCastle != null) {
				nextCastleMarker.position = nextCastle.sprite.position + new Vector3 (nextCastle.sprite.width / 2 - nextCastleMarker.width / 2, nextCastleMarker.height / 2 + bounce, -5) + selectorOffsets[nextCastle.type].markerOffset * worldMap.scale.x;
			} else {
				nextCastleMarker.position = markerOnButtonPosition + new Vector3 (0, bounce, 0);
			}
		}
	}

	/// <summary>
	/// First counts completed normal and boss castles per area as keys and updates the gate locks.
	/// It then walks mapAdventures in order: areas beyond currentArea get no icon, chests are
	/// collected as candidates, and castles are chained through info.previous to decide locks and
	/// glows.
	/// </summary>
	private void GenerateAdventureIcons () {
		keys = new Dictionary<AdventureInfo, UISprite> ();
		EpicWorldMap.instance.keysPerArea = new int[EpicWorldMap.instance.areaXCoordinates.Length];
		Dictionary<int, List<AdventureInfo>> silverChests = new Dictionary<int, List<AdventureInfo>> ();
		Dictionary<int, List<AdventureInfo>> goldChests = new Dictionary<int, List<AdventureInfo>> ();
		ThroneRoomData data = ThroneRoomData.Load ();

		foreach (AdventureInfo info in EpicWorldMap.instance.mapAdventures) {
			if (info.type == AdventureType.Boss || info.type == AdventureType.Normal) {
				if (data.IsCastleCompleted (info.adventureName)) {
					EpicWorldMap.instance.keysPerArea[info.area]++;
				}
			}
			if (info.type == AdventureType.Gate) {
				SetupGate (info);
			}
		}

		UpdateLocks (data);

		if (UnityEngine.Debug.isDebugBuild) {
			currentArea = Mathf.Min (currentArea, maxArea);
		}

		AdventureInfo previous = null;
		bool anyCompleted = false;
		foreach (AdventureInfo info in EpicWorldMap.instance.mapAdventures) {
			string spriteName = null;
			EpicWorldMap.SetArea (info, worldMap.scale.x);
			if (info.area > currentArea) {
				if (gateLocks.ContainsKey (info)) {
					foreach (UISprite gateLock in gateLocks[info]) {
						if (gateLock != null) {
							gateLock.hidden = true;
						}
					}
				}
			} else {
				switch (info.type) {
				case AdventureType.Normal:
					spriteName = "ui_castle_normal";
					break;
				case AdventureType.SilverChest:
					if (!silverChests.ContainsKey (info.area)) {
						silverChests.Add (info.area, new List<AdventureInfo> ());
					}
					// && binds tighter than ||. A silver chest qualifies when the area has at
					// least one key and the chest is not done, or whenever its area is already
					// behind currentArea. Gold chests need two keys.
					if (EpicWorldMap.instance.keysPerArea[info.area] > 0 && !data.IsCastleCompleted (info.adventureName) || info.area < currentArea) {
						silverChests[info.area].Add (info);
					}
					break;
				case AdventureType.GoldChest:
					if (!goldChests.ContainsKey (info.area)) {
						goldChests.Add (info.area, new List<AdventureInfo> ());
					}
					if (EpicWorldMap.instance.keysPerArea[info.area] > 1 && !data.IsCastleCompleted (info.adventureName) || info.area < currentArea) {
						goldChests[info.area].Add (info);
					}
					break;
				case AdventureType.Boss:
					spriteName = "ui_castle_boss";
					break;
				case AdventureType.EndBoss:
					spriteName = "ui_castle_endboss.png";
					break;
				case AdventureType.Gate:
					// A gate completed on this very visit stays closed so CastleCompletedFanfare
					// can open it.
					spriteName = info.completed && (lastCompleted != info.adventureName || !CurrentGameData.instance.adventureCompletedForTheFirstTime) ? "ui_gate_open.png" : "ui_gate_closed.png";
					break;
				}

				// An uncompleted castle whose predecessor is not completed gets a lock. One whose
				// predecessor is done (or that has none) becomes the marker target and gets a
				// glow. CreateMarker is called for each such castle, so the last one processed
				// wins.
				if (info.type == AdventureType.Boss || info.type == AdventureType.Normal || info.type == AdventureType.Gate || info.type == AdventureType.EndBoss) {
					info.previous = previous;
					previous = info;
					if (data.IsCastleCompleted (info.adventureName)) {
						anyCompleted = true;
						if (info.type != AdventureType.Gate && info.type != AdventureType.EndBoss) {
							// The castle just finished keeps its plain image so the fanfare can
							// swap in the completed one.
							if (lastCompleted == info.adventureName && CurrentGameData.instance.adventureCompletedForTheFirstTime) {
								spriteName += ".png";
							} else {
								spriteName += "_completed.png";
							}
						}
						info.completed = true;
						info.locked = false;
					} else {
						info.completed = false;
						if (info.type != AdventureType.Gate && info.type != AdventureType.EndBoss) {
							spriteName += ".png";
						}
						if (info.previous != null && !info.previous.completed) {
							info.locked = true;
							UISprite lockSprite = CreateSprite ("WorldMapGUI", "ui_lock.png", -3);
							lockSprite.scale = worldMap.scale;
							keys.Add (info, lockSprite);
						} else {
							info.locked = false;
							CreateMarker (info, "WorldMapGUI", -7);
							if (info.type != AdventureType.Gate) {
								string glowSize = info.type == AdventureType.Boss ? "large" : "normal";
								info.glowSprite = CreateSprite ("WorldMapGUI", "map_castleglow_" + glowSize + ".png", -4);
								info.glowSprite.scale = worldMap.scale;
							}
						}
					}
				}

				if (spriteName != null) {
					UISprite sprite = CreateSprite ("WorldMapGUI", spriteName, -2);
					sprite.scale = worldMap.scale;
					info.sprite = sprite;
					// The castle just visited is positioned at once, so the iris and fanfare can
					// use its frame before the first UpdateWorldMapIconPositions.
					if (info.adventureName == lastCompleted) {
						Vector3 offset = info.position * worldMap.scale.x * UI.instance.scale;
						offset.y = -offset.y;
						offset.y += info.sprite.height;
						Vector3 position = worldMap.position + offset;
						position.z = -1;
						info.sprite.position = position;
					}
				}
			}
		}

		// One random chest per area: gold whenever candidates exist, silver only after any castle
		// has been completed.
		EpicWorldMap.instance.goldChest = new AdventureInfo[EpicWorldMap.instance.areaXCoordinates.Length];
		EpicWorldMap.instance.silverChest = new AdventureInfo[EpicWorldMap.instance.areaXCoordinates.Length];
		for (int area = 0; area < EpicWorldMap.instance.goldChest.Length; ++area) {
			if (goldChests.ContainsKey (area) && goldChests[area].Count > 0) {
				EpicWorldMap.instance.goldChest[area] = goldChests[area].GetRandomElement ();
			}
			if (anyCompleted && silverChests.ContainsKey (area) && silverChests[area].Count > 0) {
				EpicWorldMap.instance.silverChest[area] = silverChests[area].GetRandomElement ();
			}
		}
	}

	/// <summary>
	/// Grows the chest along chestLocationAppear over 0.5 s. While the chest is off-screen, t
	/// advances without yielding, so hidden chests finish within one frame. animating keeps
	/// UpdateWorldMapIconPositions from moving it meanwhile, and the routine stops if the map
	/// destroyed the sprite.
	/// </summary>
	private IEnumerator ScaleChest (AdventureInfo info, Vector3 position) {
		info.sprite.scale = worldMap.scale;
		info.sprite.position = position;
		info.animating = true;
		float t = 0;
		while (t < 1) {
			if (info.sprite == null) {
				yield break;
			}
			if (IsChestVisible (position, info)) {
				info.sprite.beginUpdates ();
				info.sprite.scale = Vector3.one * worldMap.scale.x * chestLocationAppear.Evaluate (t);
				info.sprite.position = position;
				info.sprite.endUpdates ();
				yield return null;
			}
			t += Time.deltaTime * 2;
		}
		info.sprite.scale = worldMap.scale;
		info.sprite.position = position;
		yield return null;
		info.sprite.position = position;
		info.animating = false;
	}

	/// <summary>
	/// Map-space position scaled to the screen with y flipped, shifted by the sprite's unscaled
	/// height. The chest is centred, so this differs from the castle placement.
	/// </summary>
	private Vector3 CalculateChestPosition (AdventureInfo info) {
		Vector3 offset = info.position * worldMap.scale.x * UI.instance.scale * UI.instance.customScale;
		offset.y = -offset.y;
		offset.y += info.sprite.height / info.sprite.scale.y;
		Vector3 position = worldMap.position + offset;
		position.z = -1;
		return position;
	}

	/// <summary>
	/// Only a horizontal test against the screen width.
	/// </summary>
	private bool IsChestVisible (Vector3 position, AdventureInfo info) {
		return position.x - info.sprite.width / 2 >= 0 && position.x - info.sprite.width < Screen.width;
	}

	/// <summary>
	/// The 0.25 s pause happens only for a visible chest, so off-screen chests do not hold up the
	/// sequence.
	/// </summary>
	private IEnumerator SpawnChestLocation (AdventureInfo info, string spriteName) {
		info.sprite = CreateSprite ("WorldMapGUI", spriteName, -1);
		UIToolkit.instances["WorldMapGUI"].sort ();
		info.sprite.centerize ();
		Vector3 position = CalculateChestPosition (info);
		StartCoroutine (ScaleChest (info, position));
		SoundManager.PlaySound (gameObject, "map-chest-appear", false, 0);
		if (IsChestVisible (position, info)) {
			yield return new WaitForSeconds (.25f);
		}
	}

	/// <summary>
	/// Silver chests spawn first, then gold, one after another.
	/// </summary>
	private IEnumerator SpawnChestLocations () {
		for (int i = 0; i < EpicWorldMap.instance.silverChest.Length; ++i) {
			if (EpicWorldMap.instance.silverChest[i] != null) {
				AdventureInfo info = EpicWorldMap.instance.silverChest[i];
				yield return StartCoroutine (SpawnChestLocation (info, "ui_chest_silver.png"));
			}
		}
		for (int i = 0; i < EpicWorldMap.instance.goldChest.Length; ++i) {
			if (EpicWorldMap.instance.goldChest[i] != null) {
				AdventureInfo info = EpicWorldMap.instance.goldChest[i];
				yield return StartCoroutine (SpawnChestLocation (info, "ui_chest_golden.png"));
			}
		}
	}

	/// <summary>
	/// Scales each axis along its own curve while holding the starting position. t advances at 1 /
	/// worldMapSelectorPopInTime per second.
	/// </summary>
	private IEnumerator AnimateScale (AnimationCurve xCurve, AnimationCurve yCurve, float time, UISprite sprite) {
		Vector3 endScale = sprite.scale;
		Vector3 position = sprite.position;
		float t = 0;
		while (t < 1) {
			float lerpX = xCurve.Evaluate (t);
			float lerpY = yCurve.Evaluate (t);
			sprite.scale = new Vector3 (endScale.x * lerpX, endScale.y * lerpY, 0);
			sprite.position = position;
			yield return null;
			t += Time.deltaTime * (1 / worldMapSelectorPopInTime);
		}
		sprite.scale = endScale;
	}

	/// <summary>
	/// Clears the request flag, then fades the selector in while it pops to size.
	/// </summary>
	private IEnumerator AnimateSelector () {
		animateSelector = false;
		SoundManager.PlaySound (gameObject, "map-area-select", false, 0);
		selector.alphaFromTo (worldMapSelectorFadeTime, 0, 1, Easing.Linear.easeIn);
		yield return StartCoroutine (AnimateScale (worldMapSelectorScaleCurveX, worldMapSelectorScaleCurveY, worldMapSelectorPopInTime, selector));
	}

	private AdventureInfo[] mapAdventures {
		get {
			return EpicWorldMap.instance.mapAdventures;
		}
	}

	public string GetAdventureName () {
		return selected.adventureName;
	}

	private bool CanBeSelected (AdventureInfo info) {
		return info.selectable;
	}

	/// <summary>
	/// Moves every non-animating icon to the map position plus its scaled map coordinates, with y
	/// flipped. Glows, locks and gate locks follow their icons, and the clouds follow the first
	/// locked area.
	/// </summary>
	private void UpdateWorldMapIconPositions () {
		foreach (AdventureInfo info in mapAdventures) {
			if (info.sprite == null || info.animating) {
				continue;
			}
			Vector3 offset = info.position * worldMap.scale.x * UI.instance.scale * UI.instance.customScale;
			offset.y = -offset.y;
			offset.y += info.sprite.height;
			Vector3 position = worldMap.position + offset;
			position.z = -1;
			if (info.type == AdventureType.GoldChest || info.type == AdventureType.SilverChest) {
				info.sprite.position = CalculateChestPosition (info);
			} else {
				info.sprite.position = position;
			}

			if (info.glowSprite != null) {
				Vector3 glowPosition = info.sprite.position + selectorOffsets[info.type].glowOffset * worldMap.scale.x * UI.instance.scale * UI.instance.customScale;
				glowPosition.z = -4;
				info.glowSprite.position = glowPosition;
			}

			if (keys != null && keys.ContainsKey (info)) {
				Vector3 keyOffset = Vector3.zero;
				if (selectorOffsets.ContainsKey (info.type)) {
					keyOffset = selectorOffsets[info.type].keyOffset * UI.instance.scale * UI.instance.customScale;
				}
				keys[info].position = info.sprite.position + keyOffset * worldMap.scale.x + new Vector3 (0, 0, -1);
			}

			if (info.type == AdventureType.Gate) {
				UpdateGate (info);
			}
		}

		if (currentArea < EpicWorldMap.instance.areaXCoordinates.Length) {
			float x = (EpicWorldMap.instance.areaXCoordinates[currentArea] + cloudOffsetX) * worldMap.scale.x * UI.instance.scale * UI.instance.customScale;
			Vector3 topOffset = new Vector3 (x, 0, -4);
			Vector3 bottomOffset = new Vector3 (x, -cloudTop.height, -4);
			cloudTop.position = worldMap.position + topOffset;
			cloudBottom.position = worldMap.position + bottomOffset;
			// A filler sprite is created once, as soon as the clouds reach the screen, to cover
			// everything to their right.
			if (cloudTop.position.x < Screen.width) {
				if (filler == null) {
					filler = CreateSprite ("WorldMapGUI", "ui_filler.png", -3);
					filler.setSize (Screen.width - cloudTop.position.x + 100, cloudTop.height + cloudBottom.height + 200);
					UIToolkit.instances["WorldMapGUI"].sort ();
				}
				filler.position = cloudTop.position + new Vector3 (cloudTop.width - 50, 100, 1);
			}
		}
	}

	/// <summary>
	/// Types the line one character per 0.1 s above the speaker and hides it after length / 10 + 1
	/// seconds: a 20-character line stays 3 s. Each speaker reuses one text instance. The line must
	/// not be empty.
	/// </summary>
	public IEnumerator Say (GameCharacter speaker, string line) {
		Debug.Log ("Say: " + line);
		if (dialogueLines == null) {
			dialogueLines = new Dictionary<GameCharacter, UITextInstance> ();
		}
		UITextInstance dialogueLine;
		if (!dialogueLines.ContainsKey (speaker)) {
			dialogueLine = uiFloaterText.addTextInstance (line, 0, 0);
			dialogueLine.alignMode = UITextAlignMode.Center;
			dialogueLines.Add (speaker, dialogueLine);
		} else {
			dialogueLine = dialogueLines[speaker];
			dialogueLine.hidden = false;
		}

		float lastCharacter = 0;
		int characters = 1;
		dialogueLine.text = line.Substring (0, 1);
		float t = 0;
		while (t < line.Length / 10f + 1) {
			if (t - lastCharacter > .1f && characters < line.Length) {
				lastCharacter = t;
				characters++;
				dialogueLine.text = line.Substring (0, characters);
			}
			Vector2 screenPosition = mainCamera.camera.WorldToScreenPoint (speaker.transform.position + Vector3.up);
			screenPosition.y -= Screen.height;
			dialogueLine.position = screenPosition;
			yield return null;
			t += Time.deltaTime;
		}
		dialogueLine.hidden = true;
	}
	
	/// <summary>
	/// Shows the home castle hit rect in the editor while the map exists.
	/// </summary>
	void OnDrawGizmos ()
	{
		if (worldMap != null) {
			Vector3 pos = worldMap.position;
			pos += new Vector3(playerCastle.x, -playerCastle.y, 0);
			Vector3 size = new Vector3(playerCastle.width, playerCastle.height, 5);
			pos += new Vector3(size.x / 2, -size.y / 2, 0);
			Gizmos.DrawWireCube(pos, size);
		}
	}
	
	bool IsBackButtonPressed() {
		return Input.GetButtonUp("Back");
	}
	
	/// <summary>
	/// Mouse drags scroll by the per-frame x change. A change above 0.5% of the screen width (5 px
	/// on 1000) marks the touch as moved, which suppresses taps. After release the remaining speed
	/// decays by 2.5% per frame and stops below 2 px.
	/// </summary>
	private void WorldMapControls () {

		if (Input.GetMouseButton(0)) {
			enableKbScroll = false;
			if (startPosition < 0) {
				startPosition = Input.mousePosition.x;
			} else {
				difference = Input.mousePosition.x - startPosition;
				startPosition = Input.mousePosition.x;
				if (Mathf.Abs(difference) > Screen.width * 0.005f) {
					moved = true;
				}
			}
			
		} else {
			if (startPosition >= 0) {
				startPosition = -1;
			}
			
			if (Mathf.Abs(difference) > 0) {
				difference = Mathf.Lerp(difference, 0, 0.025f);
				if (Mathf.Abs(difference) < 2) {
					difference = 0;
				}
			}
		}
		
		if (controllersConnected && ! controllerButtonSpritesSetup) {
			SetupWorldMapControllerSprites ();
		}
		
		if (startPosition < -1) {
			startPosition = -1;
		}
		// Controller steps happen when the stick returns to centre. Pushing right gives a negative
		// kbDifference, so on release the index rises by one. It wraps through -1 (home) and skips
		// adventures that cannot be selected.
		if (startPosition == -1) {
			if (! UnityEngine.Debug.isDebugBuild || ! EpicDebugger.instance.debugControls) {
				float kbMove = 0;
				if (controllersConnected) {
					Controller.player.Update ();
					kbMove = Controller.player.GetJoystick().x * -10;
					if (kbMove == 0) {
						kbMove = Controller.player.GetJoystick().y * -10;
					}
				}
				
				if (kbMove == 0 && kbDifference != 0) {
					do {
						selectedIndex -= (int)Mathf.Sign (kbDifference);
						if (selectedIndex >= mapAdventures.Length) {
							selectedIndex = -1;
						}
						if (selectedIndex < -1) {
							selectedIndex = mapAdventures.Length - 1;
						}
					} while (selectedIndex != -1 && ! CanBeSelected(mapAdventures[selectedIndex]));
					enableKbScroll = true;
					animateSelector = true;
				}
				kbDifference = kbMove;
			}
		}
		
		// kbScroll is the distance needed to centre the selection. PositionWorldMap applies it
		// times delta time, so scrolling eases in and ends below 1 unit.
		if (selectedIndex >= 0) {
			float position = -mapAdventures[selectedIndex].position.x + Screen.width / 2;
			kbScroll = position - worldMap.position.x;
		} else {
			float position = -playerCastle.x + Screen.width / 2;
			kbScroll = position - worldMap.position.x;
		}
		
		
		if (!enableKbScroll) {
			kbScroll = 0;
		} else {
			if (Mathf.Abs(kbScroll) < 1) {
				enableKbScroll = false;
			}
		}
		
		if (controllersConnected) {
			if (Controller.player.GetButtonUp(0)) {
				ActivateButton ("map_play");
			}
			if (Controller.player.GetButtonUp(1)) {
				ActivateButton ("map_back");
			}
		}
		
		if (IsBackButtonPressed ()) {
			ActivateButton ("map_back");
		}
	}
	
	private float PositionWorldMap () {
		// move the map
		float newX = Mathf.Clamp (worldMap.position.x + difference + kbScroll * Time.deltaTime, maxX, 0);
		// Clamps the map between maxX and 0 and keeps the right half attached to the left half's
		// edge.
		worldMap.position = new Vector3 (newX, worldMap.position.y, 0);
		worldMapRight.position = new Vector3 (newX + worldMap.width, worldMap.position.y, 0);
		return newX;
	}
	
	private void UpdateWorldMapArrows (float newX) {
		
		// update arrow buttons
		if (rightArrow != null) {
			// Each arrow shows only while the map can still scroll that way.
			if (newX > maxX) {
				rightArrow.hidden = false;
			} else {
				rightArrow.hidden = true;
			}
			if (newX < 0) {
				leftArrow.hidden = false;
			} else {
				leftArrow.hidden = true;
			}
		}
	}
	
	/// <summary>
	/// Centres the adventure on the screen at once, within the scroll limits. With position x 800,
	/// scale 1, map scale 2 and a 1000-wide screen, the target is -1100 before clamping.
	/// </summary>
	private void JumpTo (AdventureInfo info) {
		float scale = UI.instance.scale * UI.instance.customScale;
		float targetPosition = -info.position.x * scale * worldMap.scale.x + Screen.width / 2;
		float newX = Mathf.Clamp (targetPosition, maxX, 0);
		worldMap.position = new Vector3 (newX, worldMap.position.y, 0);
		worldMapRight.position = new Vector3 (newX + worldMap.width, worldMap.position.y, 0);
	}
	
	/// <summary>
	/// Same target as JumpTo, reached linearly over one second.
	/// </summary>
	private IEnumerator ScrollTo (AdventureInfo info) {
		float scale = UI.instance.scale * UI.instance.customScale;
		float targetPosition = -info.position.x * scale * worldMap.scale.x + Screen.width / 2;
		float newX = Mathf.Clamp (targetPosition, maxX, 0);
		float start = worldMap.position.x;
		
		float t = 0;
		while (t < 1) {
			float x = Mathf.Lerp (start, newX, t);
			worldMap.position = new Vector3 (x, worldMap.position.y, 0);
			worldMapRight.position = new Vector3 (x + worldMap.width, worldMap.position.y, 0);
			yield return null;
			t += Time.deltaTime;
		}
		worldMap.position = new Vector3 (newX, worldMap.position.y, 0);
		worldMapRight.position = new Vector3 (newX + worldMap.width, worldMap.position.y, 0);
	}
	
	/// <summary>
	/// The first tap on a location selects it and a second tap starts it. Taps after a drag or
	/// during an overlay are ignored.
	/// </summary>
	private void HandleControlsForLocation (int i) {
		AdventureInfo info = mapAdventures[i];
		if (Input.GetMouseButtonUp (0) && ! Overlay.animating && _acceptButtons && ! moved && CanBeSelected (info)) {	
			if (info.sprite.frame.Contains (Input.mousePosition)) {
				if (selectedIndex == i) {
					selected = mapAdventures[selectedIndex];
					StartCoroutine (HideWorldMap ());
					EpicData.epicInstance.SetNextAdventureName(selected.adventureName);
				} else {
					selectedIndex = i;
				}
			}
		}
	}
	
	/// <summary>
	/// The tap is flipped to top-origin y and offset by the map scroll before testing the home
	/// rect. moved is cleared on every release, after the location handlers have already checked it
	/// this frame.
	/// </summary>
	private void HandleControlsForPlayerCastle () {
		
		if (Input.GetMouseButtonUp (0)) {
			Vector3 pos = Input.mousePosition;
			pos.y = Screen.height - pos.y;
			if (! moved) {
				
				if (playerCastle.Contains(pos - new Vector3(worldMap.position.x,0,0))) {
					if (selectedIndex != -1) {
						selectedIndex = -1;
						animateSelector = true;
						selected = null;
					} else {
						StartCoroutine (HideWorldMap (true));
						EpicData.epicInstance.SetNextAdventureName(null);
					}
				}
			}
			moved = false;
		} 
	}
	
	/// <summary>
	/// Called once per frame while the map is open: input and scrolling first, then taps, then
	/// marker and icon positions, then selection visuals.
	/// </summary>
	public void WorldMapUpdate () {
		if (animatingMenu) {
			return;
		}
		
		if (acceptButtons && ! Overlay.animating) {
			WorldMapControls ();
			float newX = PositionWorldMap ();
			
			UpdateWorldMapArrows (newX);
		}
		
		// check if a location has been selected
		for (int i = 0; i < mapAdventures.Length; ++i) {
			
			if (acceptButtons) {
				HandleControlsForLocation (i);
			}
		}
		
		if (acceptButtons) {
			HandleControlsForPlayerCastle ();
		}
		
		UpdateMarker (null);
		UpdateWorldMapIconPositions ();
		
		SelectLocation ();
	}
	
	/// <summary>
	/// A changed selection refreshes the info panel and requests a selector pop. Play is enabled
	/// only while something is selected. animateSelector is cleared at the end so the pop starts
	/// only once per change.
	/// </summary>
	void SelectLocation () {
		
		if (selectedIndex >= 0) {
			selected = mapAdventures[selectedIndex];
			
			
			if (selected != lastSelected) {
				UpdateLocationInfo (selected);
				animateSelector = true;
			}
			lastSelected = selected;
		} else if (acceptButtons) {
			
			selector.hidden = false;
			UpdateSelector ();
			lastSelected = null;
			
			
		}
		
		if (selected != null) {
			mapPlayButton.disabled = false;
			if (selected.sprite != null) {
				
				selector.hidden = false;
				
				UpdateSelector ();
			}
		} else {
			mapPlayButton.disabled = true;
		}
		
		
		animateSelector = false;
		UpdateControllerButtonStates ();
	}
	
	
	/// <summary>
	/// Home sits under the centre of the castle rect; an adventure uses its icon position plus the
	/// per-type offset. Scale is reset only when a pop animation is requested.
	/// </summary>
	void UpdateSelector () {
		if (selectedIndex < 0) {
			Vector3 pos = worldMap.position + new Vector3 (playerCastle.x + playerCastle.width / 2, -playerCastle.y - playerCastle.height, 0);
			pos += playerCastleSelectorOffset * worldMap.scale.x * UI.instance.scale * UI.instance.customScale;
			pos.z = -1;
			selector.position = pos;
			if (animateSelector) {
				UpdateLocationInfo (null);
				selector.scale = playerCastleSelectorScale * worldMap.scale.x;
				StartCoroutine(AnimateSelector());
			}
		} else {
			Vector3 pos = selected.sprite.position;
			pos.z = -1;
			Vector3 offset = Vector3.zero;
			if (selectorOffsets.ContainsKey (selected.type)) {
				offset = selectorOffsets[selected.type].offset * UI.instance.scale * UI.instance.customScale;
				if (animateSelector) {
					selector.scale = selectorOffsets[selected.type].scale * worldMap.scale.x;
				}
			}
			selector.position = pos + offset * worldMap.scale.x;
			if (animateSelector) {
				StartCoroutine(AnimateSelector());
			}

		}
		
		
	}

	/// <summary>
	/// Set by the ending and death buttons; ShowGameEnding and ShowDeath wait on them.
	/// </summary>
	bool endEnding;
	bool endDeath;
	int currentMenu;
	public AnimationCurve endingKingMovement1;
	public AnimationCurve endingPantsMovement1;
		
	/// <summary>
	/// endingScreenOpen makes menusOpen true and stops pausing while the death screen waits for
	/// endDeath.
	/// </summary>
	public IEnumerator ShowDeath () {
		acceptButtons = true;
		
		endingScreenOpen = true;
		
		Debug.Log ("Show Death");
		yield return StartCoroutine (FadeGUI ("Ingame", true, 1));
		
		SetVisible ("death", true);
		currentMenu = DEATH_MENU;
		while (! endDeath) {
			yield return null;
		}
		
		SetVisible ("death", false);
		
		endingScreenOpen = false;
	}

	Rect quadRect;
	float logoWidth = 0;

	/// <summary>
	/// Builds a textured quad on the UI layer from a copy of the Ingame material. Mode 0 keeps
	/// fractional right and top margins: on a 1000-wide screen with x 0.05 and width 200, the left
	/// edge is 750. Mode 1 centres the quad, and any other mode centres it horizontally against the
	/// top edge.
	/// </summary>
	private GameObject CreateUIQuaad (Vector2 position, Texture2D texture, float scale = 1, int mode = 0) {
		Debug.Log ("scale:" + scale);
		GameObject quad = new GameObject ("Logo");
		
		Material material = (Material)Instantiate (UIToolkit.instances["Ingame"].material);
		material.mainTexture = texture;
		quad.layer = LayerMask.NameToLayer ("UI");
		quad.transform.position = new Vector3(0, -Screen.height, 190);
		
		quad.AddComponent<MeshRenderer> ();
		quad.renderer.material = material;
		
		MeshFilter filter = quad.AddComponent<MeshFilter> ();
		
		Mesh mesh = new Mesh ();
		
		Vector3[] vertices = new Vector3[4];
		float width = texture.width * scale;
		float height = texture.height * scale;
		logoWidth = width;
		float x;
		float y;
		if (mode == 0) {
			x = Screen.width - position.x * Screen.width - width;
			y = Screen.height - position.y * Screen.height - height;
		} else if (mode == 1) {
			x = Screen.width / 2 - width / 2;
			y = Screen.height / 2 - height / 2;
		} else {
			x = Screen.width / 2 - width / 2;
			y = Screen.height - height;
		}
		// quadRect is measured from the bottom of the screen, like Input.mousePosition, so
		// ShowNotification can hit-test taps against it directly.
		quadRect = new Rect(x, y, width, height);
		float x2 = x + width;
		float y2 = y + height;
		vertices [0] = new Vector3 (x, y, 0);
		vertices [1] = new Vector3 (x2, y, 0);
		vertices [2] = new Vector3 (x, y2);
		vertices [3] = new Vector3 (x2, y2);
		
		
		// Two triangles, 0-2-1 and 2-3-1, cover the quad's four corners.
		int[] triangles = new int[6];
		triangles[0] = 0;
		triangles[1] = 2;
		triangles[2] = 1;
		triangles[3] = 2;
		triangles[4] = 3;
		triangles[5] = 1;
		
		Vector2[] uv = new Vector2[4];
		
		uv [0] = new Vector2 (0, 0);
		uv [1] = new Vector2 (1, 0);
		uv [2] = new Vector2 (0, 1);
		uv [3] = new Vector2 (1, 1);
		
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = uv;
		filter.mesh = mesh;
		
		return quad;
	}

	public IEnumerator ShowGameEnding () {
		acceptButtons = true;
		
		endingScreenOpen = true;
		acceptInput = false;
		
		
		
		// The 2048-wide background is scaled to the screen height against a 1217 reference, but
		// never narrower than the screen. At height 1217 the width is 2048.
		float width = 2048 * (Screen.height / 1217.0f);
		if (width < Screen.width) {
			width = Screen.width;
		}
		Debug.Log (width);
		float backPixel = 831;
		// The UVs start at row 831 of 2048, so only the part above that row is shown.
		float vBackPixelPos = backPixel / 2048;
		Debug.Log ("Show Ending");
		GameObject background = new GameObject ("Background");
		
		Material material = (Material)Instantiate (UIToolkit.instances["Ingame"].material);
		material.mainTexture = (Texture2D)Resources.Load ("GUI/ending_background");
		
		background.AddComponent<MeshRenderer> ();
		background.renderer.material = material;
		background.layer = LayerMask.NameToLayer ("UI");
		background.transform.position = new Vector3(Screen.width / 2, -Screen.height, 190);
		
		MeshFilter filter = background.AddComponent<MeshFilter> ();
		
		Mesh mesh = new Mesh ();
		
		Vector3[] vertices = new Vector3[4];
		vertices [0] = new Vector3 (-width/2, 0, 0);
		vertices [1] = new Vector3 (width / 2, 0, 0);
		vertices [2] = new Vector3 (-width/2, Screen.height);
		vertices [3] = new Vector3 (width / 2, Screen.height);
		
		
		int[] triangles = new int[6];
		triangles[0] = 0;
		triangles[1] = 2;
		triangles[2] = 1;
		triangles[3] = 2;
		triangles[4] = 3;
		triangles[5] = 1;
		
		Vector2[] uv = new Vector2[4];
		float optimalUW = 1;
		Debug.Log (optimalUW);
		uv [0] = new Vector2 (0, vBackPixelPos);
		uv [1] = new Vector2 (optimalUW, vBackPixelPos);
		uv [2] = new Vector2 (0, 1);
		uv [3] = new Vector2 (optimalUW, 1);
		
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		filter.mesh = mesh;
		
		yield return StartCoroutine (FadeGUI ("Ingame", true, 1));
		parser.GetElement<UITextInstance> ("ending_main_text").text = "";
		GameObject pants = (GameObject)Instantiate(Resources.Load("Prefabs/Ending Objects/Epic Pants"));
		pants.transform.localScale = Vector3.one * 200 * UI.instance.scale;
		pants.transform.rotation = Quaternion.Euler(0, 90, 0);
		
		pants.animation.wrapMode = WrapMode.Loop;
		
		
		// The player is detached, disabled, moved onto the UI layer and made kinematic, so the
		// scripted run is not disturbed by its own logic or physics.
		GameObject king = GameData.instance.GetPlayer().gameObject;
		king.transform.parent = null;
		
		GameData.instance.GetPlayer().enabled = false;
		king.SetLayerRecursively(LayerMask.NameToLayer ("UI"));
		
		float kingY = -Screen.height * .85f;
		
		
		
		king.transform.position = new Vector3(-250 * UI.instance.scale, kingY, 60);
		king.transform.rotation = Quaternion.Euler(0, 90, 0);
		king.transform.localScale = Vector3.one * 200 * UI.instance.scale;
		
		king.animation.Play("run");
		king.SetActive (true);
		king.rigidbody.isKinematic = true;
		
		float t = 0;
		while (t < 1) {
			float curve = endingPantsMovement1.Evaluate(t);
			
			float pantsX = Screen.width * 0.6f * curve;
			pants.transform.position = new Vector3(pantsX, kingY, 100);
			
			yield return null;
			t += Time.deltaTime * .5f;
		}
		
		pants.animation.CrossFade ("idle", .5f);
		
		yield return new WaitForSeconds(1);
		
		Quaternion startPantsRot = pants.transform.rotation;
		Quaternion endPantsRot = Quaternion.Euler(0, 180, 0);
		t = 0;
		while (t < 1) {
			pants.transform.rotation = Quaternion.Lerp(startPantsRot, endPantsRot, t);
			
			yield return null;
			t += Time.deltaTime * 5;
		}
		
		yield return new WaitForSeconds (1);
		
		t = 0;
		while (t < 1) {
			float curve = endingKingMovement1.Evaluate(t);
			
			// The king runs in from the left while its run animation slows as the curve approaches
			// 1.
			float kingX = Mathf.Lerp(-200 * UI.instance.scale, Screen.width * .4f, curve);
			king.transform.position = new Vector3(kingX, kingY, 100);
			
			king.animation["run"].speed = 1 - curve; 
			
			yield return null;
			t += Time.deltaTime * .5f;
		}

		king.animation.CrossFade("idle", .5f);
		
		yield return new WaitForSeconds (1);
		
		king.animation.CrossFade("attack", .5f);
		
		yield return new WaitForSeconds (1);
		
		startPantsRot = pants.transform.rotation;
		endPantsRot = Quaternion.Euler(0, 90, 0);
		t = 0;

		while (t < 1) {
			pants.transform.rotation = Quaternion.Lerp(startPantsRot, endPantsRot, t);
			
			yield return null;
			t += Time.deltaTime * 2.5f;
		}
		
		pants.animation["run"].speed = .5f;
		pants.animation.CrossFade("run", .5f);
		
		t = 0;
		while (t < 1) {
			float curve = endingPantsMovement1.Evaluate(t);
			
			float pantsX = Mathf.Lerp(Screen.width * 0.6f, Screen.width * 1.1f, curve);
			pants.transform.position = new Vector3(pantsX, kingY, 100);
			
			yield return null;
			t += Time.deltaTime * .25f;
		}

		SetVisible ("ending", true);
		parser.GetElement<UIButton> ("end_ending_continue").hidden = true;
		parser.GetElement<UIButton> ("end_ending_restart").hidden = true;
		
		string endingString = Strings.Get("ending");
		GameObject textEffect = (GameObject)Instantiate(Resources.Load("Prefabs/Ending Objects/effect_text"));
		UITextInstance text = parser.GetElement<UITextInstance>("ending_main_text");
		// Types the ending text one character per 0.1 s, with the text effect following the last
		// letter. The continue and restart buttons appear only afterwards.
		for (int i = 0; i <= endingString.Length; ++i) {
			text.text = endingString.Substring(0, i);
			if (i > 0) {
				textEffect.transform.position = text.textSprites[text.textSprites.Count - 1].position + new Vector3(0, 0, 100);
			}
			yield return new WaitForSeconds(.1f);
		}

		parser.GetElement<UIButton> ("end_ending_continue").hidden = false;
		parser.GetElement<UIButton> ("end_ending_restart").hidden = false;
		textEffect.particleSystem.Stop();
		currentMenu = ENDING_MENU;
		while (! endEnding) {
			yield return null;
		}
		
		SetVisible ("ending", false);
		
		endingScreenOpen = false;
	}

	//Achievements UI
	
	public override void ShowAchievementsUI ()
	{
		
		// Reuses the pause backdrop and the submenu back button. The submenu_back branch in
		// ActivateButton closes this list.
		SetPauseMenuBG(true);
		SetVisible ("pause_menu", false);
		SetVisible ("submenu_back_button", true);
		achievementsUIOpen = true;
		CreateAchievements ();
	}
	
	float lastMouseYPosition;
	float currentDifference;
	float maxDifference;
	bool scrolling = false;

	/// <summary>
	/// Keeps the total scroll between 0 and maxDifference and moves the sprites only by the allowed
	/// part. At 10 with a step of -30, the total becomes 0 and the sprites move by -10.
	/// </summary>
	private void MoveAchievementsUI (float difference) {
		if (Mathf.Abs (difference) > 0) {
			
			currentDifference += difference;
			Debug.Log ("Current diff: " + currentDifference);
			if (currentDifference < 0) {
				difference -= currentDifference;
				currentDifference = 0;
			}
			if (currentDifference > maxDifference) {
				difference -= currentDifference - maxDifference;
				currentDifference = maxDifference;
			}
			
			foreach (UISprite sprite in achievementsUISprites) {
				Vector3 pos = sprite.position;
				pos.y += difference;
				sprite.position = pos;
			}
		}
	}
	
	/// <summary>
	/// A mouse drag scrolls by the vertical mouse change. Controller taps scroll one row per tap.
	/// </summary>
	private void AchievementsUIUpdate () {
		float mouseY = Input.mousePosition.y;
		
		if (Input.GetMouseButtonDown(0)) {
			lastMouseYPosition = mouseY;
		} else if (Input.GetMouseButton(0) && mouseY > 0) {
			float diff = mouseY - lastMouseYPosition;
			Debug.Log("Mouse Y = " + mouseY + " last Pos = " + lastMouseYPosition);
			MoveAchievementsUI(diff);
			
		} else {

			if (Controller.player.GetTap (1)) {
				MoveAchievementsUI(achievementBackgroundHeight);
			} 
			if (Controller.player.GetTap (0)) {
				MoveAchievementsUI(-achievementBackgroundHeight);
			} 
		}
		lastMouseYPosition = mouseY;
	}
	
	float achievementBackgroundHeight;
	/// <summary>
	/// Scrolls one row per second in the given direction; scrolling prevents overlapping runs.
	/// </summary>
	private IEnumerator ScrollToNextAchievement (int direction) {
		if (! scrolling) {
			scrolling = true;
			float t = 0;
			while (t < 1) {
				Debug.Log(achievementBackgroundHeight);
				MoveAchievementsUI(direction * Time.deltaTime * achievementBackgroundHeight);
				yield return null;
				t += Time.deltaTime;
			}
			scrolling = false;
		}
	}
	
	List<UISprite> achievementsUISprites;
	
	public float achievementInterval = 1.2f;
	public Color achievementLockedBackgroundColor = new Color(.25f, .25f, .25f, 1);
	public Color achievementLockedTextColor = new Color(.25f, .25f, .25f, 1);

	/// <summary>
	/// On first use it builds one frame per achievement, stacked achievementInterval rows apart and
	/// laid out like the popup. Hidden, incomplete achievements get a hidden frame and no row.
	/// Locked ones are tinted and show their pre-description. Later calls only restack the visible
	/// frames.
	/// </summary>
	private void CreateAchievements () {
		List<string> achievements = Achievements.GetAchievementIDs ();
		currentDifference = 0;
		
		if (achievementsUISprites == null) {
			achievementsUISprites = new List<UISprite>();
			int counter = 0;
			for (int i = 0; i < achievements.Count; ++i) {
				UISprite background = CreateSprite("MenuGUI", "ui_achievement_frame_complete.png", 0);
				
				background.position = new Vector3(Screen.width / 2 - background.width / 2, - counter * background.height * achievementInterval, 0);
				// maxDifference is the scroll needed to bring the last row on screen. With
				// 120-unit rows, the tenth at y -1080 and an 800-high screen, it is 1080 - 800 +
				// 120 = 400.
				maxDifference = -background.position.y - Screen.height + background.height * achievementInterval;
				achievementBackgroundHeight = background.height * achievementInterval;
				
				bool completed = SocialWrapper.IsAchievementCompleted (achievements[i]);
				if (! completed) {
					background.color = achievementLockedBackgroundColor;
				}
				
				Vector2 backgroundPos = parser.GetPosition("achievement_popup_background");
				if (completed) {
					UISprite icon = CreateSprite("MenuGUI", Achievements.GetIcon(achievements[i]), -1);
					Vector2 iconPos = parser.GetPosition("achievement_icon") - backgroundPos;
					icon.position = background.position + new Vector3(iconPos.x, iconPos.y - icon.height / 2, -1);
					icon.ParentTo(background);
				}
				
				Vector2 textPos = parser.GetPosition("achievement_text") - backgroundPos;
				UIText uiText = ((UIToolkitParser)parser).GetUIText("MenuGUI");
				Vector3 pos = background.position + new Vector3(textPos.x, -textPos.y, 0);
				UITextInstance text = uiText.addTextInstance(Achievements.GetName(achievements[i]), pos.x, -pos.y, UI.instance.customScale, -1, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
				text.ParentTo(background);
				text.wrapWidth = achievementTextWidth;
				text.text = completed ? Achievements.GetName(achievements[i]) : Achievements.GetPreDescription(achievements[i]);
				if (! completed) {
					text.setColorForAllLetters(achievementLockedTextColor);
				}
				
				if (completed) {
					Vector2 pointsPos = parser.GetPosition("achievement_points") - backgroundPos;
					pos = background.position + new Vector3(pointsPos.x, -pointsPos.y, 0);
					UITextInstance points = uiText.addTextInstance("0", pos.x, -pos.y, UI.instance.customScale, -1, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
					points.ParentTo(background);
					points.text = Achievements.GetPoints (achievements[i]);
				}			

				achievementsUISprites.Add(background);

				if (! completed && Achievements.IsHidden(achievements[i])) {
					background.hidden = true;
				} else {
					counter ++;
				}
			}
		} else {
			int counter = 0;
			for (int i = 0; i < achievements.Count; ++i) {
				UISprite sprite = achievementsUISprites[i];
				bool completed = SocialWrapper.IsAchievementCompleted (achievements[i]);
				if (completed || ! Achievements.IsHidden (achievements[i])) {
					sprite.hidden = false;
					sprite.position = new Vector3(Screen.width / 2 - sprite.width / 2, - counter * sprite.height * achievementInterval, 0);
					maxDifference = -sprite.position.y - Screen.height + sprite.height * achievementInterval;
					counter ++;
				}
			}
		}
	}

	private void HideAchievementsUI () {
		achievementsUIOpen = false;
		foreach (UISprite achievementSprite in achievementsUISprites) {
			achievementSprite.hidden = true;
		}
	}

	//Buy UI

	private GameObject CreateBackground(float depth) {
		// Builds the same background quad as ShowGameEnding, with the depth given by the caller.
		float width = 2048 * (Screen.height / 1217.0f);
		if (width < Screen.width) {
			width = Screen.width;
		}
		Debug.Log (width);
		float backPixel = 831;
		float vBackPixelPos = backPixel / 2048;
		Debug.Log ("Show Ending");
		GameObject background = new GameObject ("Background");
		
		Material material = (Material)Instantiate (UIToolkit.instances["Ingame"].material);
		material.mainTexture = (Texture2D)Resources.Load ("GUI/ending_background");
		
		background.AddComponent<MeshRenderer> ();
		background.renderer.material = material;
		background.layer = LayerMask.NameToLayer ("UI");
		background.transform.position = new Vector3(Screen.width / 2, -Screen.height, depth);
		
		MeshFilter filter = background.AddComponent<MeshFilter> ();
		
		Mesh mesh = new Mesh ();
		
		Vector3[] vertices = new Vector3[4];
		vertices [0] = new Vector3 (-width/2, 0, 0);
		vertices [1] = new Vector3 (width / 2, 0, 0);
		vertices [2] = new Vector3 (-width/2, Screen.height);
		vertices [3] = new Vector3 (width / 2, Screen.height);
		
		
		int[] triangles = new int[6];
		triangles[0] = 0;
		triangles[1] = 2;
		triangles[2] = 1;
		triangles[3] = 2;
		triangles[4] = 3;
		triangles[5] = 1;
		
		Vector2[] uv = new Vector2[4];
		float optimalUW = 1;
		Debug.Log (optimalUW);
		uv [0] = new Vector2 (0, vBackPixelPos);
		uv [1] = new Vector2 (optimalUW, vBackPixelPos);
		uv [2] = new Vector2 (0, 1);
		uv [3] = new Vector2 (optimalUW, 1);
		
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		filter.mesh = mesh;

		return background;
	}

	/// <summary>
	/// Uses menu index 3 for back handling. The trial art goes on top of a depth-199 background and
	/// stays until trialEndClosed is set by trial_restart or by trial mode ending.
	/// </summary>
	public IEnumerator ShowTrialEnd () {
		endingScreenOpen = true;
		currentMenu = 3;
		yield return StartCoroutine (FadeGUI ("Ingame", true, 2));
		SetVisible ("trial", true);
		acceptButtons = true;
		CreateBackground (199);

		CreateUIQuaad (Vector2.zero, (Texture2D)Resources.Load ("GUI/ui_retina_trialmenu"), UI.instance.customScale * UI.instance.scale / 2.2f, 2);
	

		while (! trialEndClosed) {
			yield return null;
		}
		SetVisible ("trial", false);
	}
	
	public void BuyGame () {
	}

	#region BigPackNotifications
	public IEnumerator ShowNotification () {
		// Blocks other menus, loads a text whose first line names an image and whose optional
		// second line is a link, and shows the image centred. A tap inside the image opens the
		// link and closes the notification.
		notificationOpen = true;
		notificationsClosed = false;
		yield return StartCoroutine (FadeGUI ("Ingame", true, 2));
		SetPauseMenuBG (true);
		SetVisible ("notification", true);
		WWW www = new WWW ("http://www.notifications.example/apps/notifications.php?platform=" + Application.platform + "&lowEnd=" + EpicSettings.lowEndDevice);
	
		yield return www;
		
		string[] lines = www.text.Split ('\n');
		WWW imageWWW = new WWW ("http://www.notifications.example/apps/" + lines[0]);
		yield return imageWWW;

		Texture2D notificationImage = imageWWW.textureNonReadable;
		Debug.Log ("Image Loaded " + notificationImage.width);
		
		
		Vector2 position = new Vector2 (0, 0);
		GameObject notification = CreateUIQuaad (position, notificationImage, .5f * UI.instance.scale * UI.instance.customScale, 1);
		notification.transform.position = new Vector3(0, -Screen.height, 0);
		
		while (! notificationsClosed) {
			if (Input.GetMouseButtonUp (0)) {
				if (quadRect.Contains (Input.mousePosition) && lines.Length > 1) {
					Debug.Log (lines[1]);
					Application.OpenURL (lines[1]);
					notificationsClosed = true;
				}
			}
			yield return null;
		}
		notificationOpen = false;
		Destroy (notification);
		SetPauseMenuBG (false);
		SetVisible ("notification", false);
		StartCoroutine (FadeGUI ("Ingame", false, 2));
	}

	#endregion

	#region Achievements Discovered

	/// <summary>
	/// True while the scrolling achievement list is shown; OnUpdate then runs AchievementsUIUpdate.
	/// </summary>
	bool achievementsUIOpen = false;

	#endregion

	#region Skip to Press Start vs. Pause Menu

	/// <summary>
	/// Set by trial_restart, or by OnUpdate when trial mode ends while the trial screen is open.
	/// </summary>
	bool trialEndClosed = false;
	
	#endregion

}
