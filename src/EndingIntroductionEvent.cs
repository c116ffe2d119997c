/*
 * Runs the ending introduction. EventStart spawns the ending cutscene object under the player and
 * hands the Ending coroutine to the event invoker, whose completion callback sets a flag that
 * EventUpdate turns into IsEnd for the event queue. The coroutine moves the player beside the
 * ending statue behind a fade and plays the cutscene until it reports its end. It then opens the
 * epilogue and restores camera following and offset.
 */
using UnityEngine;
using System.Collections;
using GarraLix;
public class EndingIntroductionEvent : EventActionBase
{
    bool m_exitEvent;

    [SerializeField]
    EndingEventObject m_endingAnim;

    public override void EventStart()
    {
        GameObject prefab = GarraLix.AB.AssetBundleUtility.AssetBundleLoadPrefab(GarraLix.AB.AssetBundleType.Scene, "Battle", "EndingEvent");
        if (prefab != null)
        {
            // Parented to the player, then offset locally by the gap between the player's center
            // and its transform position, so the cutscene is placed on the player's center.
            GameObject obj = Object.Instantiate<GameObject>(prefab, PlayerController.Instance.Player.transform);//playerの子供にする
            
            obj.transform.localPosition = PlayerController.Instance.PlayerCenterPos-PlayerController.Instance.Player.transform.position;
            m_endingAnim = obj.GetComponent<EndingEventObject>();
        }

        // Runs alongside other coroutines; EventUpdate only sees the end through m_exitEvent.
        SingletonMonoBehaviour<EventInvoker>.Instance.AddCoroutineParallel(Ending(), () =>
        {
            m_exitEvent = true;
        });
    }

    public override void EventUpdate()
    {
        if (m_exitEvent)
        {
            IsEnd = true;
            return;
        }
    }

    public override void EventSkip()
    {

    }


    IEnumerator Ending()
    {
        yield return new WaitForSeconds(1.0f);
        
        EndingStatue statue = SingletonMonoBehaviour<GimmickManager>.Instance.GetEndingStatue();
        // Without a statue the coroutine stops here, before any fade or camera change.
        if (statue == null)
        {
            yield break;
        }

        Fade.Instance.PlayManual(() =>
        {
            // The camera shifts 8 units right while the player is placed 8 units left of the
            // statue center, keeping its y and z; for example, a statue center at x 20 puts the
            // player at x 12.
            float moveDist = 8;
            SingletonMonoBehaviour<CameraManager>.Instance.AddCameraOffset = new Vector2(moveDist,0);//スタッツ右側に寄せる

            Vector3 player = PlayerController.Instance.Player.transform.position;
            Vector3 moveStatuePos = new Vector3(statue.GetCentorPosition().x - moveDist, player.y, player.z);

            PlayerController.Instance.setInit(moveStatuePos,1.0f);
        }, () => { });


        yield return new WaitForSeconds(1.0f);

        // Camera following is off while the cutscene plays and is turned back on after it.
        SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerEventDuring = false;

        Fade.Instance.Exit();

        Vector3 playerPosition = PlayerController.Instance.PlayerCenterPos;
        m_endingAnim.Play();
        // Polls each frame until the cutscene's BlackOut fade has finished.
        while (!m_endingAnim.IsEnd())
        {
            yield return null;
        }

        Epilogue.Open();//エピローグを開く
        SingletonMonoBehaviour<GameMain>.Instance.SetCameraActive(true);//カメラを生かす

        Fade.Instance.PlayBlackOutAuto(null, 1.0f);

        SingletonMonoBehaviour<CameraManager>.Instance.IsMoveFollowPlayerEventDuring = true;
       
        SingletonMonoBehaviour<CameraManager>.Instance.AddCameraOffset = new Vector2(0, 0);

    }


}
