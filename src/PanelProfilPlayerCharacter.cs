/*
 * Shows a profile popup for a username, with a grid of chat command buttons chosen by the viewer's
 * role and by whether the profile is the viewer's own. Start registers the panel with
 * CanvasInterface and hides it. ShowProfile stores the username, sets the labels, shows the panel
 * and calls Refresh to rebuild the grid. Each button fills the chat input with a command template
 * for that username and hides the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class PanelProfilPlayerCharacter : PanelBase
{
    public GameObject goTextUsername;
    GameObject goButtonAddFriend;
    GameObject goButtonPrivateMessage;
    public GameObject goGridLayout;

    string Username;

    void Start()
    {
        CanvasInterface.Instance.panelCharacterProfil = this;
        Hide();
    }

    void Update()
    {

    }

    public void ShowProfile(string username)
    {
        Username = username;

        if (goTextUsername)
        {
            // The username goes into the first legacy Text found under the label object.
            goTextUsername.GetComponentInChildren<Text>().text = Username;
        }

        if (goButtonAddFriend)
        {
            goButtonAddFriend.GetComponentInChildren<Text>().text = Translate.Get("Add as Friend");
            goButtonAddFriend.GetComponent<Button>().onClick.AddListener(delegate { });
        }

        if (goButtonPrivateMessage)
        {
            goButtonPrivateMessage.GetComponentInChildren<Text>().text = Translate.Get("Send Private Message");
            goButtonPrivateMessage.GetComponent<Button>().onClick.AddListener(delegate { });
        }

        Show();
        Refresh();
    }

    internal void Refresh()
    {
        if (goGridLayout)
        {
            // Old buttons are removed first, so each Refresh starts from an empty grid.
            UtilsUnity.DeleteAllChildren(goGridLayout);

            // SelfClick is an exact string comparison between the profile name and the account's
            // playername.
            bool SelfClick = Username == Engine.GetAccount().playername;
            Debug.Log("DebugStep5 ");
            Debug.Log(SelfClick);
            Debug.Log(Username);
            Debug.Log(Engine.GetAccount().playername);

            List<ChatCommandSettings> ListCmd = new List<ChatCommandSettings>();
            ListCmd = ChatCommandSettings.GetCommandsListFor(Engine.GetAccount().role, true, SelfClick);

            for (int i = 0; i < ListCmd.Count; i++)
            {
                // Cmd is a per-iteration local, so each button's closure keeps its own command.
                ChatCommandSettings Cmd = ListCmd[i];

                GameObject Clone = Instantiate(RessourcesManager.Main.UIButtonAdaptableSize);
                Clone.GetComponentInChildren<Text>().text = Cmd.GetCommandBase();
                Clone.transform.SetParent(goGridLayout.transform);
                // The scale is reset to 1 after parenting, because SetParent keeps the world
                // transform by default and would otherwise change the scale.
                Clone.transform.localScale = new Vector3(1, 1, 1);

                if (Clone)
                {
                    Clone.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        // The template is filled with the profiled username, not the viewer's.
                        CanvasInterface.Instance.PrepareTemplateMessageAndFocus(Cmd.GetDefaultTemplateWithValues(Username));
                        Hide();
                    });
                }
            }
        }
    }
}
