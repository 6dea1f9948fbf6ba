/*
 * Runs a login panel that sends typed credentials and shows inline login messages. Start
 * translates labels, hooks the buttons to web pages or to login, and adds tooltips and hover
 * cursors. The two input fields are cached once and looked up again later if still missing.
 * Keyboard handling spans phases of a frame: Update remembers which field had focus, LateUpdate
 * swaps focus on Tab, and TryHandleReturnKey submits on Return using a flag set by the fields'
 * end-edit listeners. Messages go to a TextMeshPro label whose forgot-password link is detected by
 * TextMeshLoginMessageClick, which also shows a hand cursor over links.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class PanelLogin : PanelBase
{
	/// <summary>
	/// Embedded as the link id in the message markup and compared in OnLoginMessageLinkClicked, so
	/// both uses stay in step through this one constant.
	/// </summary>
	private const string ForgotPasswordLinkId = "forgot_password";
	private const string ForgotPasswordLinkColor = "#FFFFFF";

	public GameObject goButtonLogin;
	public GameObject goButtonRegister;
	public GameObject goButtonGuest;
	public GameObject goButtonSite;
	public GameObject goButtonDiscord;
	public GameObject goInputUsername;
	public GameObject goInputPassword;
	public GameObject goBtnEye;
	public GameObject goTitle;
	public GameObject goLoginMessage;
	/// <summary>
	/// Flipped by the eye button; false maps to the Password content type, so the field starts
	/// masked.
	/// </summary>
	private bool _passwordVisible;
	/// <summary>
	/// Set by an end-edit listener when Return is down, then read and cleared by the next
	/// TryHandleReturnKey call. A Return that already ended editing therefore still counts as input
	/// context.
	/// </summary>
	private bool _returnEndEditThisFrame;
	private InputField _usernameField;
	private InputField _passwordField;
	/// <summary>
	/// Written by Update and FocusField. Lets LateUpdate and ShouldConsumeTab know where Tab was
	/// pressed from even when focus has already left both fields that frame.
	/// </summary>
	private InputField _lastFocusedField;
	private TextMeshProUGUI _loginMessageTmp;

	private void Start()
	{
		CanvasInterface.Instance.panelLogin = this;

		// The login and register objects are used without the null checks that the optional
		// objects below get, so they must be assigned.
		goButtonLogin.GetComponentInChildren<Text>().text = Translate.Get("Login");
		goButtonLogin.GetComponentInChildren<Button>().onClick.AddListener(() => ClickLogin());

		goButtonRegister.GetComponentInChildren<Text>().text = Translate.Get("Create account");
		goButtonRegister.GetComponentInChildren<Button>().onClick.AddListener(() =>
		{
			Application.OpenURL(GetWebsiteRegisterUrl());
			GameAnalytics.Record("register_click");
		});

		if (goTitle)
		{
			goTitle.GetComponentInChildren<Text>().text = Translate.Get("Login");
		}

		if (goButtonGuest)
		{
			goButtonGuest.GetComponentInChildren<Text>().text = Translate.Get("Guest");
			goButtonGuest.GetComponentInChildren<Button>().onClick.AddListener(() =>
			{
				Hide();
				GameAnalytics.Record("login_guest_click");
			});
		}

		if (goButtonSite)
		{
			var txt = goButtonSite.GetComponentInChildren<Text>();
			if (txt != null)
			{
				txt.text = Translate.Get("Website");
			}

			var button = goButtonSite.GetComponentInChildren<Button>();
			if (button != null)
			{
				button.onClick.AddListener(() =>
				{
					Application.OpenURL(GetWebsiteHomeUrl());
					GameAnalytics.Record("open_website");
				});
			}

			// The tooltip binds to the button's object when one was found, otherwise to the root
			// object.
			TooltipSourceHandler.Bind(
				button != null ? button.gameObject : goButtonSite,
				TooltipStyle.JoinLines(
					TooltipStyle.TitleLine(Translate.Get("Website")),
					TooltipStyle.Hint(Translate.Get("Open the official Dranono website"))),
				KeyCode.None,
				TooltipPlacement.AboveCursor);
		}

		if (goButtonDiscord)
		{
			var txt = goButtonDiscord.GetComponentInChildren<Text>();
			if (txt != null)
			{
				txt.text = Translate.Get("Discord");
			}

			var button = goButtonDiscord.GetComponentInChildren<Button>();
			if (button != null)
			{
				button.onClick.AddListener(() =>
				{
					Application.OpenURL(CommonSettings.DISCORD_URL);
					GameAnalytics.Record("discord_click");
				});
			}

			TooltipSourceHandler.Bind(
				button != null ? button.gameObject : goButtonDiscord,
				TooltipStyle.JoinLines(
					TooltipStyle.TitleLine(Translate.Get("Discord")),
					TooltipStyle.Hint(Translate.Get("Join the official Dranono Discord"))),
				KeyCode.None,
				TooltipPlacement.AboveCursor);
		}

		if (goBtnEye)
		{
			goBtnEye.GetComponentInChildren<Button>().onClick.AddListener(TogglePasswordVisibility);
		}

		// The true argument includes inactive children, so fields under disabled parents are still
		// found.
		_usernameField = goInputUsername != null ? goInputUsername.GetComponentInChildren<InputField>(true) : null;
		_passwordField = goInputPassword != null ? goInputPassword.GetComponentInChildren<InputField>(true) : null;

		if (_usernameField != null)
		{
			_usernameField.placeholder.GetComponent<Text>().text = Translate.Get("Playername or Email");
		}

		if (_passwordField != null)
		{
			_passwordField.placeholder.GetComponent<Text>().text = Translate.Get("Password");
		}

		WireLoginFieldSubmit(_usernameField);
		WireLoginFieldSubmit(_passwordField);
		// Impede que o EventSystem mova foco quando TAB é consumido/manual.
		DisableLoginFieldNavigation(_usernameField);
		DisableLoginFieldNavigation(_passwordField);

		WireLoginMessage();

		EnsureHandCursor(goButtonLogin);
		EnsureHandCursor(goButtonRegister);
		EnsureHandCursor(goButtonGuest);
		EnsureHandCursor(goButtonSite);
		EnsureHandCursor(goButtonDiscord);
		EnsureHandCursor(goBtnEye);
		EnsureTextCursor(goInputUsername);
		EnsureTextCursor(goInputPassword);

		// Prefills the username from the last login and empties the password.
		ApplyRememberedLogin();
	}

	public override void OnShow()
	{
		base.OnShow();
		ApplyRememberedLogin();
		// AutoFocus calls ApplyRememberedLogin again, then picks which field receives focus.
		AutoFocus();
	}

	public override void OnHide()
	{
		// Forgets focus history and the message. It deselects only when the selection is one of
		// the login inputs, so focus held elsewhere is left alone.
		_lastFocusedField = null;
		ClearLoginMessage();
		if (EventSystem.current != null && IsLoginInput(EventSystem.current.currentSelectedGameObject))
		{
			EventSystem.current.SetSelectedGameObject(null);
		}
	}

	/// <summary>Opened when guest hits a message/social wall.</summary>
	public void ShowFromGuestWall(string reason)
	{
		Show();
		// GuestGate maps the reason to a text key, which is then translated before display.
		SetLoginMessage(Translate.Get(GuestGate.WallCopyForReason(reason)));
	}

	/// <summary>
	/// Fills username (last login) and clears password so the next login does not
	/// reuse a stale password from a different account.
	/// </summary>
	private void ApplyRememberedLogin()
	{
		// Looks up the fields again if still null, so the method still fills them when called
		// before Start has cached them.
		if (_usernameField == null && goInputUsername != null)
		{
			_usernameField = goInputUsername.GetComponentInChildren<InputField>(true);
		}

		if (_passwordField == null && goInputPassword != null)
		{
			_passwordField = goInputPassword.GetComponentInChildren<InputField>(true);
		}

		string remembered = Account.GetRememberedLastLogin();
		// Fills only an empty field, so a name the user has already typed survives the panel being
		// shown again.
		if (_usernameField != null && !string.IsNullOrEmpty(remembered) && string.IsNullOrEmpty(_usernameField.text))
		{
			_usernameField.text = remembered;
		}

		if (_passwordField != null)
		{
			_passwordField.text = "";
		}
	}

	private void Update()
	{
		if (IsHidden())
		{
			_lastFocusedField = null;
			return;
		}

		var focused = ResolveFocusedLoginField();
		if (focused != null)
		{
			_lastFocusedField = focused;
			return;
		}

		// On a Tab frame focus may already have left both fields, so the remembered field is kept
		// for LateUpdate to use later in the same frame.
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			return;
		}

		_lastFocusedField = null;
	}

	private void LateUpdate()
	{
		if (IsHidden())
		{
			return;
		}

		if (!Input.GetKeyDown(KeyCode.Tab))
		{
			return;
		}

		// Falls back to the field Update remembered when Tab has already moved focus away.
		var focused = ResolveFocusedLoginField() ?? _lastFocusedField;
		if (focused == null)
		{
			return;
		}

		// With two fields, Tab and Shift+Tab both toggle focus. From username it goes to password;
		// from password or any other case it goes to username.
		var target = focused == _usernameField ? _passwordField : _usernameField;
		// Stops when the other field is missing, for example Tab from username with no password
		// field.
		if (target == null || target == focused)
		{
			return;
		}

		FocusField(target);
	}

	private static void DisableLoginFieldNavigation(InputField field)
	{
		if (field == null)
		{
			return;
		}

		// Navigation is a struct, so it is copied, changed and assigned back; writing
		// field.navigation.mode directly would not compile.
		Navigation nav = field.navigation;
		nav.mode = Navigation.Mode.None;
		field.navigation = nav;
	}

	/// <summary>Resolves focus when currentSelectedGameObject is null (TAB moved focus off the input).</summary>
	private InputField ResolveFocusedLoginField()
	{
		// Checks the fields' own isFocused first, then the EventSystem selection on the field or
		// anywhere under its root object, then the nearest InputField parent of the selection.
		if (_usernameField != null && _usernameField.isFocused)
		{
			return _usernameField;
		}

		if (_passwordField != null && _passwordField.isFocused)
		{
			return _passwordField;
		}

		var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
		if (selected == null)
		{
			return null;
		}

		if (_usernameField != null
			&& (selected == _usernameField.gameObject || IsUnder(selected, goInputUsername)))
		{
			return _usernameField;
		}

		if (_passwordField != null
			&& (selected == _passwordField.gameObject || IsUnder(selected, goInputPassword)))
		{
			return _passwordField;
		}

		var owner = selected.GetComponentInParent<InputField>();
		if (owner == _usernameField)
		{
			return _usernameField;
		}

		if (owner == _passwordField)
		{
			return _passwordField;
		}

		return null;
	}

	private void WireLoginFieldSubmit(InputField input)
	{
		if (input == null)
		{
			return;
		}

		// O handler único é TryHandleReturnKey().
		input.onEndEdit.AddListener(_ =>
		{
			// Only end-edits caused by Return or keypad Enter set the flag. End-edits from
			// clicking away or pressing Tab leave it clear.
			if (IsReturnHeld())
			{
				_returnEndEditThisFrame = true;
			}
		});
	}

	private static bool IsReturnHeld() =>
		Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter)
		|| Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);

	/// <summary>Evita TAB/Shift+TAB virar caractere no campo quando a troca manual será aplicada.</summary>
	internal bool ShouldConsumeTab()
	{
		// True whenever a login field holds focus. Otherwise true only on the Tab frame when a
		// field was remembered.
		if (ResolveFocusedLoginField() != null)
		{
			return true;
		}

		return Input.GetKeyDown(KeyCode.Tab) && _lastFocusedField != null;
	}

	internal bool HasLoginInputFocus() => ResolveFocusedLoginField() != null;

	internal bool TryHandleReturnKey(bool wasFocusedEarlierThisFrame = false)
	{
		if (IsHidden())
		{
			_returnEndEditThisFrame = false;
			return false;
		}

		var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
		// Any one signal is enough: a login input is selected, Return ended an edit, the caller
		// saw focus earlier this frame, or a field still reports focus.
		bool inputContext = IsLoginInput(selected)
			|| _returnEndEditThisFrame
			|| wasFocusedEarlierThisFrame
			|| ResolveFocusedLoginField() != null;
		// Cleared before the early return, so each end-edit counts for at most one call.
		_returnEndEditThisFrame = false;
		if (!inputContext)
		{
			return false;
		}

		// ClickLogin hides the login button while a login is pending. Return is then consumed
		// without sending the credentials a second time.
		if (goButtonLogin != null && !goButtonLogin.activeSelf)
		{
			return true;
		}

		ClickLogin();
		return true;
	}

	internal void RefocusAfterSubmit()
	{
		// Coroutines started by name can only be stopped by name, hence nameof in both calls.
		// Restarting leaves only one refocus pending.
		StopCoroutine(nameof(IERefocusAfterSubmit));
		StartCoroutine(nameof(IERefocusAfterSubmit));
	}

	private IEnumerator IERefocusAfterSubmit()
	{
		// Waits one frame before choosing a field.
		yield return null;
		if (IsHidden())
		{
			yield break;
		}

		// Password is preferred unless the username is empty. With username "abc" focus goes to
		// password; with an empty username it goes to username.
		var preferred = _passwordField;
		if (_usernameField != null && string.IsNullOrEmpty(_usernameField.text))
		{
			preferred = _usernameField;
		}

		FocusField(preferred != null ? preferred : _usernameField);
	}

	private void FocusField(InputField field)
	{
		if (field == null || EventSystem.current == null)
		{
			return;
		}

		// Remove o foco do outro campo antes de ativar o alvo (evita navegação oposta).
		if (_usernameField != null && _usernameField != field && _usernameField.isFocused)
		{
			_usernameField.DeactivateInputField();
		}

		if (_passwordField != null && _passwordField != field && _passwordField.isFocused)
		{
			_passwordField.DeactivateInputField();
		}

		// Selects the object, activates editing and selects it again, then records it as the last
		// focused field for Tab handling.
		EventSystem.current.SetSelectedGameObject(field.gameObject);
		field.ActivateInputField();
		field.Select();
		_lastFocusedField = field;
	}

	internal bool IsLoginInput(GameObject selected)
	{
		if (selected == null)
		{
			return false;
		}

		if (_usernameField != null
			&& (selected == _usernameField.gameObject || IsUnder(selected, goInputUsername)))
		{
			return true;
		}

		if (_passwordField != null
			&& (selected == _passwordField.gameObject || IsUnder(selected, goInputPassword)))
		{
			return true;
		}

		// Last resort: the nearest InputField above the selection must be one of the two cached
		// fields.
		var owner = selected.GetComponentInParent<InputField>();
		return owner != null && (owner == _usernameField || owner == _passwordField);
	}

	private static bool IsUnder(GameObject selected, GameObject root)
	{
		if (selected == null || root == null)
		{
			return false;
		}

		if (selected == root)
		{
			return true;
		}

		return selected.transform.IsChildOf(root.transform);
	}

	private static void EnsureHandCursor(GameObject root)
	{
		if (!root)
		{
			return;
		}

		var btn = root.GetComponentInChildren<Button>();
		// The hover cursor goes on the first Button child when there is one, otherwise on the
		// root.
		CursorHover.Ensure(btn != null ? btn.gameObject : root, CursorHoverKind.Hand);
	}

	private static void EnsureTextCursor(GameObject root)
	{
		if (!root)
		{
			return;
		}

		var input = root.GetComponentInChildren<InputField>();
		CursorHover.Ensure(input != null ? input.gameObject : root, CursorHoverKind.Text);
	}

	internal void AutoFocus()
	{
		ApplyRememberedLogin();

		var username = _usernameField != null
			? _usernameField
			: goInputUsername != null ? goInputUsername.GetComponentInChildren<InputField>() : null;
		var password = _passwordField != null
			? _passwordField
			: goInputPassword != null ? goInputPassword.GetComponentInChildren<InputField>() : null;

		// A prefilled username, such as one restored by ApplyRememberedLogin, sends focus to
		// password; otherwise focus goes to username.
		if (username != null && !string.IsNullOrEmpty(username.text) && password != null)
		{
			FocusField(password);
			return;
		}

		FocusField(username);
	}

	private void TogglePasswordVisibility()
	{
		_passwordVisible = !_passwordVisible;
		var input = _passwordField != null ? _passwordField : goInputPassword.GetComponentInChildren<InputField>();
		if (input == null)
		{
			return;
		}

		input.contentType = _passwordVisible ? InputField.ContentType.Standard : InputField.ContentType.Password;
		// Redraws the label, so the new masking shows at once without the user typing.
		input.ForceLabelUpdate();
	}

	internal void ClickLogin()
	{
		string username = (_usernameField != null ? _usernameField : goInputUsername.GetComponent<InputField>()).text;
		string password = (_passwordField != null ? _passwordField : goInputPassword.GetComponent<InputField>()).text;
		// The name is remembered before sending, so it prefills the field even if this login
		// fails.
		Account.RememberLastLogin(username);
		GameAnalytics.Record("login_attempt", "method", "manual_jwt");
		// Hiding the button marks a login as pending; TryHandleReturnKey and both coroutines below
		// depend on this.
		goButtonLogin.SetActive(false);
		// Usar mensagem inline no próprio card de login para não cobrir os campos.
		SetLoginMessage(Translate.Get("Identifying..."));
		CanvasInterface.Instance.AddCanalMessage(Translate.Get("Identifying..."), EnumCanalMessageType.SYSTEM);
		Engine.mustNotTryAutoLoginAnymore = true;
		Engine.Main.SendClass(new CTSLoginCredentials()
		{
			Login = username,
			Password = password
		});
		AnalyticsTracker.PendingLoginMethod = "manual_jwt";
		// Both coroutines run in parallel. The button comes back after five seconds even without a
		// reply, and the panel hides once the account stops being a guest. Each click starts
		// another pair.
		StartCoroutine(IEWaitingForLogin());
		StartCoroutine(AutoReactiveLoginButton());
	}

	private IEnumerator AutoReactiveLoginButton()
	{
		yield return new WaitForSeconds(5f);
		goButtonLogin.SetActive(true);
	}

	private IEnumerator IEWaitingForLogin()
	{
		// Polls once per physics step and exits only when the account no longer has the guest
		// role.
		while (Engine.GetAccount().hasRole(EnumUserRole.GUEST))
		{
			yield return new WaitForFixedUpdate();
		}

		goButtonLogin.SetActive(true);
		ClearLoginMessage();
		Hide();
	}

	private void WireLoginMessage()
	{
		_loginMessageTmp = ResolveLoginMessageTmp();
		if (_loginMessageTmp == null)
		{
			return;
		}

		// Raycasts let pointer events reach the click component, and rich text lets the link tags
		// be parsed.
		_loginMessageTmp.raycastTarget = true;
		_loginMessageTmp.richText = true;

		// Reuses an existing click component instead of adding a second one.
		var click = _loginMessageTmp.GetComponent<TextMeshLoginMessageClick>();
		if (click == null)
		{
			click = _loginMessageTmp.gameObject.AddComponent<TextMeshLoginMessageClick>();
		}

		click.Bind(_loginMessageTmp, OnLoginMessageLinkClicked);
		// The label starts empty.
		ClearLoginMessage();
	}

	private TextMeshProUGUI ResolveLoginMessageTmp()
	{
		if (_loginMessageTmp != null)
		{
			return _loginMessageTmp;
		}

		if (goLoginMessage == null)
		{
			return null;
		}

		// Looks on the object itself first, then on any descendant, including inactive ones.
		_loginMessageTmp = goLoginMessage.GetComponent<TextMeshProUGUI>();
		if (_loginMessageTmp == null)
		{
			_loginMessageTmp = goLoginMessage.GetComponentInChildren<TextMeshProUGUI>(true);
		}

		return _loginMessageTmp;
	}

	/// <summary>Shows login error / hint, optionally with a clickable forgot-password link.</summary>
	public void SetLoginMessage(string message, bool offerForgotPassword = false)
	{
		var tmp = ResolveLoginMessageTmp();
		if (tmp == null)
		{
			return;
		}

		// An empty message with no link clears the label rather than showing a blank.
		if (string.IsNullOrEmpty(message) && !offerForgotPassword)
		{
			ClearLoginMessage();
			return;
		}

		string display = message ?? "";
		if (offerForgotPassword)
		{
			string linkText = Translate.Get("Forgot password?");
			string link = "<link=\"" + ForgotPasswordLinkId + "\"><color=" + ForgotPasswordLinkColor + "><u>" + linkText + "</u></color></link>";
			// With message "Bad" and the link offered, the result is "Bad", a line break, then the
			// underlined link. With no message, only the link is shown.
			display = string.IsNullOrEmpty(display) ? link : display + "\n" + link;
		}

		// Both the holder and the label object are activated, because either may have been
		// disabled.
		if (goLoginMessage != null && !goLoginMessage.activeSelf)
		{
			goLoginMessage.SetActive(true);
		}

		tmp.gameObject.SetActive(true);
		tmp.text = display;
	}

	public void ClearLoginMessage()
	{
		var tmp = ResolveLoginMessageTmp();
		if (tmp == null)
		{
			return;
		}

		// Only the text is emptied; the objects stay active.
		tmp.text = "";
	}

	/// <summary>Shown when the login rejects credentials.</summary>
	public void ShowLoginFail(string serverMessage)
	{
		string message = string.IsNullOrEmpty(serverMessage)
			? Translate.Get("Login fail, please try again!")
			: serverMessage;

		// Failures always offer the forgot-password link, bring the login button back and refocus
		// a field.
		SetLoginMessage(message, true);
		if (goButtonLogin != null)
		{
			goButtonLogin.SetActive(true);
		}
		RefocusAfterSubmit();
	}

	private void OnLoginMessageLinkClicked(string linkId)
	{
		if (linkId != ForgotPasswordLinkId)
		{
			return;
		}

		OpenForgotPasswordUrl();
	}

	private static string ResolveWebsiteLang()
	{
		if (Engine.Main != null)
		{
			var lang = Engine.Main.GetLanguageString();
			if (!string.IsNullOrEmpty(lang))
			{
				return lang;
			}
		}

		// Falls back to "en" when the engine is missing or reports no language.
		return "en";
	}

	private static string GetWebsiteHomeUrl() => CommonSettings.BuildWebsiteHomeUrl(ResolveWebsiteLang());

	private static string GetWebsiteRegisterUrl() => CommonSettings.BuildWebsiteRegisterUrl(ResolveWebsiteLang());

	private void OpenForgotPasswordUrl()
	{
		string identity = ResolveForgotIdentity();
		string lang = ResolveWebsiteLang();
		// The trimmed identity is escaped, so "a b" becomes "a%20b". An empty identity leaves the
		// URL ending in "/forgot/".
		string encoded = string.IsNullOrEmpty(identity)
			? ""
			: Uri.EscapeDataString(identity.Trim());

		Application.OpenURL(CommonSettings.REAL_WEBSITE_BASE_URL + "/" + lang + "/users/forgot/" + encoded);
	}

	private string ResolveForgotIdentity()
	{
		if (_usernameField != null && !string.IsNullOrEmpty(_usernameField.text))
		{
			return _usernameField.text.Trim();
		}

		if (goInputUsername != null)
		{
			var field = goInputUsername.GetComponentInChildren<InputField>(true);
			if (field != null && !string.IsNullOrEmpty(field.text))
			{
				return field.text.Trim();
			}
		}

		// Falls back to the remembered login, then to an empty string.
		return Account.GetRememberedLastLogin() ?? "";
	}
}

public class TextMeshLoginMessageClick : MonoBehaviour, IPointerClickHandler, IPointerMoveHandler, IPointerExitHandler
{
	private TMP_Text _text;
	private Action<string> _onLink;
	private bool _hoveringLink;

	/// <summary>
	/// Stores the label to hit-test and the callback that receives the link id.
	/// </summary>
	public void Bind(TMP_Text text, Action<string> onLink)
	{
		_text = text;
		_onLink = onLink;
	}

	private void Awake()
	{
		// Uses the label on this object only when Bind has not already supplied one.
		if (_text == null)
		{
			_text = GetComponent<TMP_Text>();
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (_text == null || _onLink == null)
		{
			return;
		}

		// A negative index means no link lies under the pointer; the press camera is passed for
		// the hit test.
		int linkIndex = TMP_TextUtilities.FindIntersectingLink(_text, eventData.position, eventData.pressEventCamera);
		if (linkIndex < 0)
		{
			return;
		}

		string linkId = _text.textInfo.linkInfo[linkIndex].GetLinkID();
		_onLink(linkId);
	}

	public void OnPointerMove(PointerEventData eventData)
	{
		RefreshLinkCursor(eventData);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		ClearHandCursor();
	}

	private void Update()
	{
		// Polls every frame so the cursor stays correct even without pointer events, such as when
		// the text changes under a still pointer.
		if (_text != null && _text.gameObject.activeInHierarchy)
		{
			RefreshLinkCursor(null);
		}
	}

	private void OnDisable()
	{
		ClearHandCursor();
	}

	private void RefreshLinkCursor(PointerEventData eventData)
	{
		if (_text == null)
		{
			return;
		}

		// Without an event it uses the raw mouse position and no camera.
		Vector2 screenPos = eventData != null ? eventData.position : (Vector2)Input.mousePosition;
		Camera cam = eventData != null ? eventData.pressEventCamera : null;
		bool overLink = TMP_TextUtilities.FindIntersectingLink(_text, screenPos, cam) >= 0;

		if (overLink)
		{
			_hoveringLink = true;
			CursorManager.changeCursorToHand();
		}
		else if (_hoveringLink)
		{
			ClearHandCursor();
		}
	}

	private void ClearHandCursor()
	{
		// The flag guards against resetting the cursor twice, such as on exit followed by disable.
		if (!_hoveringLink)
		{
			return;
		}

		_hoveringLink = false;
		CursorManager.changeCursorToArrow();
	}
}
