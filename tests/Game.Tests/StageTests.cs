using System.Collections.Generic;
using GarraLix;
using GarraLix.Audio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StageTests : GameTest
{
    [Fact]
    public void StageStartPlacesThePlayerSpawnsTheRoomEnemiesAndStartsTheStage()
    {
        Battle.Boot();
        Battle.Register(1);
        bool wasLoading = false;
        float armedTime = -1f, timeAtFadeEnd = -1f;
        StageConnect.StartConnect(1);
        RunUntil(() =>
        {
            wasLoading |= StageConnect.IsLoading;
            if (wasLoading && !StageConnect.IsLoading && armedTime < 0f) armedTime = BattleManager.Instance.GetTime();
            if (Battle.Playable()) timeAtFadeEnd = BattleManager.Instance.GetTime();
            return Battle.Playable();
        }, 600, "the stage to become playable");

        Assert.True(wasLoading);
        Assert.Equal(1, StageFloorDB.Instance.StageNo);
        Assert.True(PlayerController.SetUp);
        // Entry 0 of the arrangement (27, 12), landed on the floor whose top is y 11.
        var player = PlayerController.Instance;
        Assert.Equal(27f, player.transform.position.x, 3);
        Assert.Equal(11f, player.transform.position.y, 2);
        var center = player.PlayerCenterPos;
        Assert.Equal(0x01, SaveData.m_playSaveData.GetDisruptSituationStage(StageFloorDB.GetFloorIndexX(center.x), StageFloorDB.GetFloorIndexY(center.y)) & 0x01);
        Assert.Equal((int)BGM_ID.STAGE_1, AudioManager.Instance.GetPlayBgmId());
        // Armed with the stage's limit (Normal: x 1) and frozen while the fade clears, then counting.
        Assert.Equal(300f, armedTime);
        Assert.Equal(300f, timeAtFadeEnd, 1);
        EngineHost.Frames(60);
        Assert.Equal(299f, BattleManager.Instance.GetTime(), 1);
        // Only the Mummy of the start room's 3 x 3 block (x 33) is spawned, not the one two rooms away (x 63).
        var mummy = Assert.Single((List<EnemyBase>)EnemyManager.Instance.Get("m_aliveEnemyList"));
        Assert.IsType<Mummy>(mummy);
        Assert.Equal("Enemy", mummy.transform.parent.name);
        Assert.Same(player.transform, mummy.Get("m_target"));

        Hold("RIGHT", 20);
        Assert.True(player.transform.position.x > 28f);
        Assert.Equal(11f, player.transform.position.y, 2);
        AssertNoScriptErrors();
    }

    [Fact]
    public void RetryAfterARestartPointPutsThePlayerBackThereWithItsHp()
    {
        Battle.Start(1);
        var player = PlayerController.Instance;
        player.setHP(3);
        BattleManager.Instance.passRestartPoint(new Vector2(30f, 11f), 1);
        player.setHP(1);

        BattleManager.Instance.restart();
        RunUntil(() => StageConnect.IsLoading, 600, "the reconnect");
        RunUntil(Battle.Playable, 600, "the stage to become playable");

        // The stage scene was loaded again with a new player, placed at the restart point facing left (1).
        var again = PlayerController.Instance;
        Assert.NotSame(player, again);
        Assert.Equal(30f, again.transform.position.x, 3);
        Assert.Equal(11f, again.transform.position.y, 2);
        Assert.Equal(-1f, again.getDirNormalize());
        Assert.Equal(3, again.HPNow);
        AssertNoScriptErrors();
    }

    [Fact]
    public void ALockedCameraStaysPutWhileThePlayerWalksAndFollowsAgainAfterRelease()
    {
        Battle.Start(1);
        var camera = CameraManager.Instance.TargetCamara.transform;
        CameraManager.Instance.LockCamera(new Vector3(40f, 16f, 0f), true);
        Hold("RIGHT", 60);
        Assert.Equal(new Vector2(40f, 16f), (Vector2)camera.position);

        CameraManager.Instance.ReleaseCamera();
        Hold("RIGHT", 30);
        Assert.NotEqual(new Vector2(40f, 16f), (Vector2)camera.position);
        AssertNoScriptErrors();
    }

    [Fact]
    public void MinusOpensTheMiniMapAndMinusAgainClosesIt()
    {
        Battle.Start(1);
        var floors = (GameObject)MiniMap.Instance.Get("m_floorParent");
        Assert.False(floors.activeSelf);

        Press("MINUS");
        Assert.True(MiniMap.Instance.IsOpen);
        Assert.True(floors.activeSelf);
        // The 10 x 10 tiles centre on the player's cell (tile 5, 5), shown in the player colour.
        var tile = floors.transform.GetChild(5 * 10 + 5).GetComponent<OneStageArea>();
        Assert.Equal(Color.red, ((Image[])tile.Get("m_dic"))[0].color);

        Press("MINUS");
        Assert.False(MiniMap.Instance.IsOpen);
        Assert.False(floors.activeSelf);

        // Two cells to the right (column 3) while closed: opened again, the map centres there, the start cell
        // (column 1) two tiles to the left in the colour of an entered cell.
        PlayerController.Instance.SetPositionAndDir(new Vector3(63f, 11f, 0f), -1f);
        EngineHost.Frames(2);
        Press("MINUS");
        tile = floors.transform.GetChild(5 * 10 + 3).GetComponent<OneStageArea>();
        Assert.Equal(new Color(0f, 0f, 1f, 0.5f), ((Image[])tile.Get("m_dic"))[0].color);
        AssertNoScriptErrors();
    }
}
