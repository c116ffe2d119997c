/*
 * Shows one scripted conversation and marks it as seen in the save data. The constructor turns the
 * talk type into a fixed list of localized lines, or for Tips into the caller's text numbers.
 * EventStart hands the lines to the MessageWindow singleton, and EventUpdate waits until the
 * window stops updating, then records the type and ends the event. CheckUseEvent reads the same
 * record, so a type already recorded is reported as unused.
 */
using UnityEngine;
using GarraLix;
using System.Collections.Generic;

public class TalkEvent : EventActionBase
{
    /// <summary>
    /// Lines shown in order; fixed at construction.
    /// </summary>
    private string[] m_message = null;

    private bool m_isTutorial = false;

    /// <summary>
    /// Also the key written to and checked in the save data, cast to byte.
    /// </summary>
    private Constants.TalkEventType m_talkEvebtType = Constants.TalkEventType.End;

    public TalkEvent(Constants.TalkEventType type, List<int> textNos = null)
    {
        var strList = new List<string>();

        m_talkEvebtType = type;
        var stageNo = StageFloorDB.Instance.StageNo;
        var baseNo = 0;

        // Each branch adds a fixed run of text numbers. A type with no branch, or Tips with null
        // textNos, leaves the message empty.
        if (type == Constants.TalkEventType.StartGame)
        {
            strList.Add(LocalizeManager.Instance.GetText(80100));
            strList.Add(LocalizeManager.Instance.GetText(80101));
            strList.Add(LocalizeManager.Instance.GetText(80102));
            strList.Add(LocalizeManager.Instance.GetText(80103));
            strList.Add(LocalizeManager.Instance.GetText(80104));
            strList.Add(LocalizeManager.Instance.GetText(80105));
            strList.Add(LocalizeManager.Instance.GetText(80106));
        }
        else if (type == Constants.TalkEventType.MuralBreak)
        {
            strList.Add(LocalizeManager.Instance.GetText(80200));
            strList.Add(LocalizeManager.Instance.GetText(80201));
            strList.Add(LocalizeManager.Instance.GetText(80202));
            strList.Add(LocalizeManager.Instance.GetText(80203));
        }
        else if (type == Constants.TalkEventType.MuralRestore)
        {
            strList.Add(LocalizeManager.Instance.GetText(80300));
            strList.Add(LocalizeManager.Instance.GetText(80301));
            strList.Add(LocalizeManager.Instance.GetText(80302));
        }
        else if (type == Constants.TalkEventType.Treasure)
        {
            strList.Add(LocalizeManager.Instance.GetText(baseNo + 0));
            strList.Add(LocalizeManager.Instance.GetText(baseNo + 1));
            strList.Add(LocalizeManager.Instance.GetText(baseNo + 2));
            strList.Add(LocalizeManager.Instance.GetText(baseNo + 3));
        }
        else if (type == Constants.TalkEventType.ResultSet)
        {
            strList.Add(LocalizeManager.Instance.GetText(80500));
            strList.Add(LocalizeManager.Instance.GetText(80501));
            strList.Add(LocalizeManager.Instance.GetText(80502));
        }
        else if (type == Constants.TalkEventType.ResultGod)
        {
            strList.Add(LocalizeManager.Instance.GetText(80600));
            strList.Add(LocalizeManager.Instance.GetText(80601));
            strList.Add(LocalizeManager.Instance.GetText(80602));
        }
        else if (type == Constants.TalkEventType.Boss1)
        {
            strList.Add(LocalizeManager.Instance.GetText(80300));
            strList.Add(LocalizeManager.Instance.GetText(80301));
            strList.Add(LocalizeManager.Instance.GetText(80302));
            strList.Add(LocalizeManager.Instance.GetText(80303));
        }
        else if (type == Constants.TalkEventType.Boss2)
        {
            strList.Add(LocalizeManager.Instance.GetText(80410));
            strList.Add(LocalizeManager.Instance.GetText(80411));
            strList.Add(LocalizeManager.Instance.GetText(80412));
            strList.Add(LocalizeManager.Instance.GetText(80413));
        }
        else if (type == Constants.TalkEventType.Boss3)
        {
            strList.Add(LocalizeManager.Instance.GetText(80420));
            strList.Add(LocalizeManager.Instance.GetText(80421));
            strList.Add(LocalizeManager.Instance.GetText(80422));
            strList.Add(LocalizeManager.Instance.GetText(80423));
        }
        else if (type == Constants.TalkEventType.Boss4)
        {
            strList.Add(LocalizeManager.Instance.GetText(80430));
            strList.Add(LocalizeManager.Instance.GetText(80431));
            strList.Add(LocalizeManager.Instance.GetText(80432));
            strList.Add(LocalizeManager.Instance.GetText(80433));
        }
        else if (type == Constants.TalkEventType.Boss5)
        {
            strList.Add(LocalizeManager.Instance.GetText(80500));
            strList.Add(LocalizeManager.Instance.GetText(80501));
            strList.Add(LocalizeManager.Instance.GetText(80502));
            strList.Add(LocalizeManager.Instance.GetText(80503));
            strList.Add(LocalizeManager.Instance.GetText(80504));
        }
        else if (type == Constants.TalkEventType.Tips && textNos != null)
        {
            // Zero entries are skipped, so textNos {5, 0, 7} yields two lines.
            for (var i = 0; i < textNos.Count; ++i)
            {
                if (textNos[i] != 0)
                {
                    strList.Add(LocalizeManager.Instance.GetText(textNos[i]));
                }
            }
        }

        m_message = strList.ToArray();
    }

    public override void EventStart()
    {
        // If another conversation is open, the event ends at once without showing its lines; the
        // save record is written only in EventUpdate.
        if (SingletonMonoBehaviour<MessageWindow>.Instance.IsUpdate)
        {//既に会話中だったら終了
            IsEnd = true;//終了
            return;
        }
        SingletonMonoBehaviour<MessageWindow>.Instance.StartUp(m_message);
    }

    public override void EventUpdate()
    {
        if (m_isTutorial)
        {
            return;
        }
        //会話が終了しているかどうか
        if (!SingletonMonoBehaviour<MessageWindow>.Instance.IsUpdate)
        {
            // The record is written only after the window has finished, so a talk is not marked
            // seen before it is shown.
            SaveData.m_playSaveData.SetTalkEvent((byte)m_talkEvebtType);
            
            //イベント終了
            IsEnd = true;
            //最下層到達時にはボスの所持する特殊武器およびスキルセーブが行われる
            if (m_talkEvebtType == Constants.TalkEventType.Boss5)
            {
                // These grants run on the same frame the event ends, and only for Boss5.
                PlayerController.Instance.SetAllWeapon();
                PlayerController.Instance.playItemGetEffect(1099); //「ボスの武器 入手」
                GameParameter.playSe(21); // スキル一覧メニュー起動音
            }
        }
    }

    public override void EventSkip()
    {
    }

    public override bool CheckUseEvent()
    {

        // Returns false once SetTalkEvent has stored this type.
        if (SaveData.m_playSaveData.CheckTalkEvent((byte)m_talkEvebtType))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// No precondition of its own.
    /// </summary>
    public override bool CheckPreCondition()
    {
        return true;
    }
}
