/*
 * Shows one button prompt at a time, parented to the player. ButtonHelp keeps that prompt object
 * and its command and help types in static fields. ButtonHelpImage, a component on the prompt
 * prefab, supplies the sprite lists and clears the static object when it is destroyed. Create
 * instantiates the prefab only when no prompt exists, then sets the child Command sprite and, for
 * arrows or SAVE, the child Help sprite. Repeating the current types returns early. Delete removes
 * the prompt only for the instanceId given to the latest Create, and it resets the types so the
 * next Create rebuilds the prompt.
 */
using System.Collections.Generic;
using UnityEngine;
using GarraLix.AB;

public class ButtonHelpImage : MonoBehaviour
{
    [SerializeField]
    public List<Sprite> m_commandTexs = new List<Sprite>();
    [SerializeField]
    public List<Sprite> m_commandTexsPC = new List<Sprite>();

    [SerializeField]
    public List<Sprite> m_helpTexs = new List<Sprite>();

    /// <summary>
    /// Clears the static prompt when this component goes away, for example together with the player
    /// it is parented to. The next Create then instantiates a new prompt instead of updating a
    /// destroyed one.
    /// </summary>
    private void OnDestroy()
    {
        if(ButtonHelp.m_obj != null)
        {
            Object.Destroy(ButtonHelp.m_obj);
            ButtonHelp.m_obj = null;
        }
    }
}

public class ButtonHelp
{
    /// <summary>
    /// The enum order does not match the sprite order: Create maps A to index 0, B to 1, X to 2 and
    /// Y to 3. All four arrows use index 4, with 5 as the arrow marker. MAX means that no prompt is
    /// set.
    /// </summary>
    public enum CommandType
    {
        X,
        Y,
        A,
        B,
        UP,
        DOWN,
        RIGHT,
        LEFT,
        MAX
    };

    /// <summary>
    /// SAVE's value 0 is used as the m_helpTexs index. NONE keeps the Help sprite off for face
    /// buttons, and MAX means that no prompt is set.
    /// </summary>
    public enum HelpType
    {
        SAVE,
        NONE,
        MAX
    };

    public static GameObject m_obj = null;

    public static CommandType m_commandType = CommandType.MAX;

    public static HelpType m_helpType = HelpType.MAX;

    /// <summary>
    /// Set by every Create call, including ones that return early or fail to load, and compared by
    /// Delete.
    /// </summary>
    public static int m_instanceId = 0;

    public static void Create(CommandType commandType,HelpType helpType, int instanceId = 0) {
        m_instanceId = instanceId;
        GameObject loadObject = null;

        if (m_obj == null)
        {
            // If the prefab fails to load, m_obj stays null and the rest of Create does nothing.
            loadObject = AssetBundleUtility.AssetBundleLoadPrefab(AssetBundleType.Scene, "Battle", "ButtonHelp");
            if (loadObject != null)
            {
                // worldPositionStays is false, so the prefab's local position is kept relative to
                // the player and the prompt follows the player.
                m_obj = GameObject.Instantiate(loadObject, PlayerController.Instance.Player.transform, false);
            }
        }
        else
        {
            // The same prompt requested again is a no-op.
            if (m_commandType == commandType && m_helpType == helpType) {
                return;
            }
        }
            
        if(m_obj != null)
        {
            m_commandType = commandType;
            m_helpType = helpType;

            // The offset is relative, so it is applied only when the object was just instantiated.
            if (loadObject != null)
            {
                m_obj.transform.localPosition = new Vector3(m_obj.transform.localPosition.x, m_obj.transform.localPosition.y + 2.75f, m_obj.transform.localPosition.z);
            }
            // Reset on each call because the arrow cases shrink the prompt to 0.8, and a later
            // face-button prompt reuses the same object.
            m_obj.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
            var buttonHelpImage = m_obj.transform.GetComponent<ButtonHelpImage>();
            switch (commandType)
            {
                // For face buttons, Command shifts to x -0.5 whenever a help type other than NONE
                // is given, leaving room for the SAVE sprite at x 0.7. The Help sprite is turned
                // off. PlatformNumber 0 reads m_commandTexs, and any other value reads
                // m_commandTexsPC.
                case CommandType.X:
                    var command = m_obj.transform.Find("Command");
                    command.transform.localPosition = new Vector3(helpType == HelpType.NONE ? 0.0f : -0.5f, 0.0f,0.0f);
                    command.GetComponent<SpriteRenderer>().sprite = GameMain.Instance.PlatformNumber == 0 ?  buttonHelpImage.m_commandTexs[2] : buttonHelpImage.m_commandTexsPC[2];
                    var helpX = m_obj.transform.Find("Help");
                    helpX.GetComponent<SpriteRenderer>().enabled = false;
                    break;
                case CommandType.Y:
                    var commandY = m_obj.transform.Find("Command");
                    commandY.transform.localPosition = new Vector3(helpType == HelpType.NONE ? 0.0f : -0.5f, 0.0f,0.0f);
                    commandY.GetComponent<SpriteRenderer>().sprite = GameMain.Instance.PlatformNumber == 0 ? buttonHelpImage.m_commandTexs[3] : buttonHelpImage.m_commandTexsPC[3];
                    var helpY = m_obj.transform.Find("Help");
                    helpY.GetComponent<SpriteRenderer>().enabled = false;
                    break;
                case CommandType.A:
                    var commandA = m_obj.transform.Find("Command");
                    commandA.transform.localPosition = new Vector3(helpType == HelpType.NONE ? 0.0f : -0.5f, 0.0f, 0.0f);
                    commandA.GetComponent<SpriteRenderer>().sprite = GameMain.Instance.PlatformNumber == 0 ? buttonHelpImage.m_commandTexs[0] : buttonHelpImage.m_commandTexsPC[0];
                    var helpA = m_obj.transform.Find("Help");
                    helpA.GetComponent<SpriteRenderer>().enabled = false;
                    break;
                case CommandType.B:
                    var commandB = m_obj.transform.Find("Command");
                    commandB.transform.localPosition = new Vector3(helpType == HelpType.NONE ? 0.0f : -0.5f, 0.0f, 0.0f);
                    commandB.GetComponent<SpriteRenderer>().sprite = GameMain.Instance.PlatformNumber == 0 ? buttonHelpImage.m_commandTexs[1] : buttonHelpImage.m_commandTexsPC[1];
                    var helpB = m_obj.transform.Find("Help");
                    helpB.GetComponent<SpriteRenderer>().enabled = false;
                    break;
                // Arrow prompts share Command sprite 4 at the centre. Help sprite 5 sits about
                // 0.43 toward the direction, rotated 0, 180, 90 or 270 degrees for up, down, left
                // and right. Setting the local helpType to NONE skips the SAVE block below, while
                // m_helpType keeps the value that was passed in.
                case CommandType.UP:
                    m_obj.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                    var commandUP = m_obj.transform.Find("Command");
                    commandUP.transform.localPosition = new Vector3(0.0f, 0.0f,0.0f);
                    commandUP.GetComponent<SpriteRenderer>().sprite = GameMain.Instance.PlatformNumber == 0 ? buttonHelpImage.m_commandTexs[4] : buttonHelpImage.m_commandTexsPC[4];
                    var helpUP = m_obj.transform.Find("Help");
                    helpUP.transform.localPosition = new Vector3(-0.015f, 0.43f, 0.0f);
                    helpUP.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                    helpUP.GetComponent<SpriteRenderer>().enabled = true;
                    helpUP.GetComponent<SpriteRenderer>().sprite = GameMain.Instance.PlatformNumber == 0 ? buttonHelpImage.m_commandTexs[5] : buttonHelpImage.m_commandTexsPC[5];
                    helpType = HelpType.NONE;
                    break;
                case CommandType.DOWN:
                    m_obj.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                    var commandDOWN = m_obj.transform.Find("Command");
                    commandDOWN.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    commandDOWN.GetComponent<SpriteRenderer>().sprite = GameMain.Instance.PlatformNumber == 0 ? buttonHelpImage.m_commandTexs[4] : buttonHelpImage.m_commandTexsPC[4];
                    var helpDOWN = m_obj.transform.Find("Help");
                    helpDOWN.transform.localPosition = new Vector3(0.015f, -0.43f, 0.0f);
                    helpDOWN.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 180.0f);
                    helpDOWN.GetComponent<SpriteRenderer>().enabled = true;
                    helpDOWN.GetComponent<SpriteRenderer>().sprite = GameMain.Instance.PlatformNumber == 0 ? buttonHelpImage.m_commandTexs[5] : buttonHelpImage.m_commandTexsPC[5];
                    helpType = HelpType.NONE;
                    break;
                case CommandType.LEFT:
                    m_obj.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                    var commandLEFT = m_obj.transform.Find("Command");
                    commandLEFT.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    commandLEFT.GetComponent<SpriteRenderer>().sprite = GameMain.Instance.PlatformNumber == 0 ? buttonHelpImage.m_commandTexs[4] : buttonHelpImage.m_commandTexsPC[4];
                    var helpLEFT = m_obj.transform.Find("Help");
                    helpLEFT.transform.localPosition = new Vector3(-0.43f, -0.015f, 0.0f);
                    helpLEFT.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 90.0f);
                    helpLEFT.GetComponent<SpriteRenderer>().enabled = true;
                    helpLEFT.GetComponent<SpriteRenderer>().sprite = GameMain.Instance.PlatformNumber == 0 ? buttonHelpImage.m_commandTexs[5] : buttonHelpImage.m_commandTexsPC[5];
                    helpType = HelpType.NONE;
                    break;
                case CommandType.RIGHT:
                    m_obj.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                    var commandRIGHT = m_obj.transform.Find("Command");
                    commandRIGHT.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    commandRIGHT.GetComponent<SpriteRenderer>().sprite = GameMain.Instance.PlatformNumber == 0 ? buttonHelpImage.m_commandTexs[4] : buttonHelpImage.m_commandTexsPC[4];
                    var helpRIGHT = m_obj.transform.Find("Help");
                    helpRIGHT.transform.localPosition = new Vector3(0.43f, 0.015f, 0.0f);
                    helpRIGHT.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 270.0f);
                    helpRIGHT.GetComponent<SpriteRenderer>().enabled = true;
                    helpRIGHT.GetComponent<SpriteRenderer>().sprite = GameMain.Instance.PlatformNumber == 0 ? buttonHelpImage.m_commandTexs[5] : buttonHelpImage.m_commandTexsPC[5];
                    helpType = HelpType.NONE;
                    break;
            }

            // Only face buttons or MAX can reach this block with SAVE. For MAX no case above ran,
            // so only the scale and this Help sprite change.
            if (helpType == HelpType.SAVE)
            {
                var helpStart = m_obj.transform.Find("Help");
                helpStart.transform.localPosition = new Vector3(0.7f, 0.0f, 0.0f);
                helpStart.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                helpStart.GetComponent<SpriteRenderer>().enabled = true;
                helpStart.GetComponent<SpriteRenderer>().sprite = buttonHelpImage.m_helpTexs[(int)helpType];
            }
        }
    }

    /// <summary>
    /// Does nothing unless instanceId matches the id recorded by the latest Create, so one owner
    /// cannot remove a prompt that another owner requested since. Resetting both types to MAX stops
    /// the next Create from taking the early return.
    /// </summary>
    public static void Delete(int instanceId = 0)
    {
        if (m_instanceId != instanceId) return;

        if (m_obj != null)
        {
            Object.Destroy(m_obj);
            m_obj = null;
        }

        m_commandType = CommandType.MAX;
        m_helpType = HelpType.MAX;
    }
}
