/*
 * Builds a grid of minimap tiles once in Start, then, while recording, turns the player's centre
 * position into a floor index every frame and ORs bits into the save data for each floor entered
 * and each step between neighbouring floors. It also places that floor's enemies whenever the
 * index changes. The MINUS button toggles the map, and MiniMapUpdate repaints every tile around
 * the player's floor from those saved bits. m_tiles, the stored player index and the blink state
 * (m_mode, m_sec) are shared across these methods. Start must run before RecordStart, because
 * RecordStart repaints m_tiles, and Update does nothing until RecordStart has set the first index.
 */
using System.Collections.Generic;
using UnityEngine;
using GarraLix;
using GarraLix.CommonInput;

/// <summary>
/// ミニマップ。
/// </summary>
public class MiniMap : SingletonMonoBehaviour<MiniMap>
{
	/// <summary>
	/// フロアの親。
	/// </summary>
	[SerializeField]
	private GameObject m_floorParent;

	/// <summary>
	/// 元となるもの。
	/// </summary>
	[SerializeField]
	private GameObject m_original;

	/// <summary>
	/// Number of tile columns; the grid holds width times height tiles, so the defaults give 10 ×
	/// 10 = 100.
	/// </summary>
	[SerializeField]
	private int m_miniMapWidth = 10;
	[SerializeField]
	private int m_miniMapHeight = 10;
	/// <summary>
	/// Horizontal gap on each side of a floor. With the defaults, one column step is 68 + 8 × 2 =
	/// 84 units.
	/// </summary>
	[SerializeField]
	private float m_lrWidth = 8;
	/// <summary>
	/// Vertical gap above and below a floor. With the defaults, one row step is 36 + 5 × 2 = 46
	/// units.
	/// </summary>
	[SerializeField]
	private float m_udHeight = 5;
	[SerializeField]
	private float m_floorWidth = 68;
	[SerializeField]
	private float m_floorHeight = 36;

	/// <summary>
	/// Grid column and row that show the player's floor. With width 10 and centre 5, columns 0 to 4
	/// show the five floors to the left and columns 6 to 9 the four floors to the right.
	/// </summary>
	[SerializeField]
	private int m_centorX = 5;
	[SerializeField]
	private int m_centorY = 5;

	//マップがオープンしているかどうか。
	private bool m_isOpen = false;
	public bool IsOpen { get { return m_isOpen; } }

	//記録状態かどうか。
	private bool m_isRecord = false;

	//ステージ番号。
	private int m_stageNo;

	//プレイヤーは前にどこにいたか。
	private int m_playerIndexX = -1;
	/// <summary>
	/// Stays -1 until RecordStart reads the player's real floor index.
	/// </summary>
	private int m_playerIndexY = -1;

	//タイルクラス。
	private OneStageArea[] m_tiles;

	/// <summary>
	/// The centre tile always gets this colour instead of its status colour.
	/// </summary>
	[SerializeField]
	private Color m_playerColor;

	/// <summary>
	/// ミニマップの初期化。
	/// </summary>
	private void Start()
	{
		//タイルを召喚する。
		List<OneStageArea> list_tiles = new List<OneStageArea>();
		// Rows are the outer loop, so tile i sits at row i / width and column i % width, which is
		// how MiniMapUpdate splits the index again.
		for(int i = 0; i < m_miniMapHeight; i++)
		{
			for(int j = 0; j < m_miniMapWidth; j++)
			{
				float positionX = (m_floorWidth + m_lrWidth * 2) * j;
				// The value is negative so that later rows are placed lower on screen.
				float positionY = -(m_floorHeight + m_udHeight * 2) * i;

				// Passing false keeps the parent's space, so the localPosition set next is
				// relative to m_floorParent.
				GameObject instance = Instantiate(m_original, m_floorParent.transform, false);
				//座標を整える。
				instance.transform.localPosition = new Vector3(positionX, positionY, 0);
				// Each copy is activated on its own, so copies still show even when the template
				// object is inactive.
				instance.SetActive(true);

				OneStageArea area = instance.GetComponent<OneStageArea>();
				list_tiles.Add(area);
			}
		}

		m_tiles = list_tiles.ToArray();
	}

	/// <summary>
	/// マップを開く。
	/// </summary>
	private void Open()
	{
		//もし、イベント中だったら開かずにリターン。
		if(EventManager.Instance.IsEvent || BattleManager.isAllStop() || GarraLix.Fade.Instance.IsPlay())
		{
			return;
		}
		m_isOpen = true;
		m_floorParent.SetActive(true);
		//開いた時点のフロアでミニマップを描き直す。
		MiniMapUpdate(m_playerIndexX, m_playerIndexY);
	}

	/// <summary>
	/// マップを閉じる。
	/// </summary>
	private void Close()
	{
		m_isOpen = false;
		m_floorParent.SetActive(false);
	}

	/// <summary>
	/// 記録開始。
	/// </summary>
	/// <param name="stageNo">ステージ番号。</param>
	public void RecordStart(int stageNo)
	{
		Vector3 pos = PlayerController.Instance.PlayerCenterPos;
		m_playerIndexX = StageFloorDB.GetFloorIndexX(pos.x);
		m_playerIndexY = StageFloorDB.GetFloorIndexY(pos.y);

		m_stageNo = stageNo;

		//プレイヤーがいるところを記録する。
		byte situation = SaveData.m_playSaveData.GetDisruptSituationStage(m_playerIndexX, m_playerIndexY);
		// Note the argument order: StageFloorDB takes (y, x), while the save data takes (x, y).
		byte gimmickBit = StageFloorDB.Instance.GetGimmickBit(m_playerIndexY, m_playerIndexX);
		situation |= (byte)Constants.StageFloorParam.UseFloor;
		situation |= gimmickBit;
		// Bits are only ORed in and never cleared, so any route bits saved earlier for this floor
		// are kept.
		SaveData.m_playSaveData.SetDisruptSituationStage(m_playerIndexX, m_playerIndexY, situation);
		//ミニマップを書き換える。
		MiniMapUpdate(m_playerIndexX, m_playerIndexY);

		//記録を開始する。
		m_isRecord = true;
		//ギミックの点滅モードを初期化する。
		m_mode = false;
		// Restarts the blink cycle so a new recording always begins in the false phase with a zero
		// timer.
		m_sec = 0;
		//点滅ギミックを適度する。
		UpdateGimmik();

		//敵のインスタンスを配置する。
		CharaArrangementDB.Instance.InstantiateFloorEnemy(m_playerIndexX, m_playerIndexY);
	}

	/// <summary>
	/// 記録停止。
	/// </summary>
	public void RecordStop()
	{
		m_isRecord = false;
	}

	/// <summary>
	/// Seconds between flips of the gimmick blink phase.
	/// </summary>
	private const float CHANGE_SEC = 2;

	//ミニマップを記録しているかどうか。
	private void Update()
	{
		// When not recording, the MINUS input below is never read, so the map cannot be opened.
		if(!m_isRecord)
		{
			//記録していなかったら、リターン。
			return;
		}

		//プレイヤーがいなければ、リターン。
		if(!PlayerController.IsInstance)
		{
			return;
		}

		//これはプレイヤーが死んでいたら、マップを強制的に閉じる。
		if(PlayerController.Instance.isDead())
		{
			if(m_isOpen)
			{
				Close();
			}
			// Returns before the stored index is updated, so no floor change is recorded while the
			// player is dead.
			return;
		}

		//プレイヤーの位置を修得する。
		Vector3 pos = PlayerController.Instance.PlayerCenterPos;
		int playerIndexX = StageFloorDB.GetFloorIndexX(pos.x);
		int playerIndexY = StageFloorDB.GetFloorIndexY(pos.y);

		//今回のフロアと、前回までいたフロアとの差を計算する。
		int diffX = playerIndexX - m_playerIndexX;
		int diffY = playerIndexY - m_playerIndexY;

		//マップ更新フラグ。
		bool isMapUpdate = (playerIndexX != m_playerIndexX || playerIndexY != m_playerIndexY);

		//もし、フロアが大きく移動していたら。
		if(Mathf.Abs(diffX) + Mathf.Abs(diffY) > 1)
		{
			//もし、移動した先が床なら……
			if(StageFloorDB.Instance[playerIndexY, playerIndexX] != 0)
			{
				//現在のフロアに乗ったのを記録する。
				byte situation = SaveData.m_playSaveData.GetDisruptSituationStage(playerIndexX, playerIndexY);
				// A jump of more than one floor, for example from (3,4) to (5,4) where |2| + |0| =
				// 2, marks only the arrival floor and writes no route bits. If the arrival cell is
				// not a floor, nothing is saved.
				byte gimmickBit = StageFloorDB.Instance.GetGimmickBit(playerIndexY, playerIndexX);
				situation |= (byte)Constants.StageFloorParam.UseFloor;
				situation |= gimmickBit;
				SaveData.m_playSaveData.SetDisruptSituationStage(playerIndexX, playerIndexY, situation);

				isMapUpdate = true;
			}
		}

		//マップ上にいるフロアが切り替わるかどうか。
		else if(isMapUpdate)
		{
			//大きく移動していない場合。
			//なおかつ、新しく今いる所も前いた所も床だったら。
			if(StageFloorDB.Instance[playerIndexY, playerIndexX] != 0
				&& StageFloorDB.Instance[m_playerIndexY, m_playerIndexX] != 0)
			{
				//双方のフロアの行き来を記録する。

				//遷移する前のフロアのステータス。
				byte formerStatus = SaveData.m_playSaveData.GetDisruptSituationStage(m_playerIndexX, m_playerIndexY);
				//行き着いた先のフロアのステータス。
				byte nowStatus = SaveData.m_playSaveData.GetDisruptSituationStage(playerIndexX, playerIndexY);

				//遷移する前のフロアは、床かどうか。
				byte formerFloor = StageFloorDB.Instance[m_playerIndexY, m_playerIndexX];
				//行き着いた先は床かどうか。
				byte nowFloor = StageFloorDB.Instance[playerIndexY, playerIndexX];
				//遷移する前のギミック。
				byte formerGimmick = StageFloorDB.Instance.GetGimmickBit(m_playerIndexY, m_playerIndexX);
				//行き着いた先のギミック。
				byte nowGimmick = StageFloorDB.Instance.GetGimmickBit(playerIndexY, playerIndexX);

				//Inをオンにする。
				formerStatus |= (byte)((byte)Constants.StageFloorParam.UseFloor | formerGimmick);
				// Entering a floor also marks both floors as used and adds their gimmick bits.
				nowStatus |= (byte)((byte)Constants.StageFloorParam.UseFloor | nowGimmick);

				//左右真ん中上下の領域で、bit情報を切り替える。
				if(diffX != 0)
				{
					//diffが0以上の場合は、rightを、そうでない場合はleftをbitにいれる。
					byte formerDiff = diffX > 0 ? (byte)Constants.StageFloorParam.RootRight : (byte)Constants.StageFloorParam.RootLeft;
					// Moving from (3,4) to (4,4) gives diffX = 1, so the old floor gets RootRight
					// and the new floor gets RootLeft. Because the total step here is exactly 1,
					// only one of diffX and diffY is non-zero.
					byte nowDiff = diffX > 0 ? (byte)Constants.StageFloorParam.RootLeft : (byte)Constants.StageFloorParam.RootRight;
					formerStatus |= formerDiff;
					nowStatus |= nowDiff;
				}
				else if(diffY != 0)
				{
					//diffが0以上の場合は、upを、そうでない場合はdownをbitにいれる。
					byte formerDiff = diffY > 0 ? (byte)Constants.StageFloorParam.RootUp : (byte)Constants.StageFloorParam.RootDown;
					byte nowDiff = diffY > 0 ? (byte)Constants.StageFloorParam.RootDown : (byte)Constants.StageFloorParam.RootUp;
					formerStatus |= formerDiff;
					nowStatus |= nowDiff;
				}

				//記録を行う。
				SaveData.m_playSaveData.SetDisruptSituationStage(m_playerIndexX, m_playerIndexY, formerStatus);
				// Both floors are written, so the step can be seen from either side.
				SaveData.m_playSaveData.SetDisruptSituationStage(playerIndexX, playerIndexY, nowStatus);
			}
		}

		//もし、フロアが切り替わっていたら。
		if(isMapUpdate)
		{
			//敵のインスタンスを配置する。
			CharaArrangementDB.Instance.InstantiateFloorEnemy(playerIndexX, playerIndexY);
		}

		// Updated after recording, so next frame's difference is measured from this floor.
		m_playerIndexX = playerIndexX;
		m_playerIndexY = playerIndexY;

		// MINUS opens the map, and closes it again.
		if(InputManager.Instance.Just(ButtonType.MINUS))
		{
			if(m_isOpen)
			{
				Close();
			}
			else
			{
				Open();
			}
		}

		//もし、閉まっていたら早期リターン。
		if(false == m_isOpen)
		{
			// While the map is closed, the blink timer does not advance.
			return;
		}

		//時間を記録する。
		m_sec += Time.deltaTime;
		// With CHANGE_SEC = 2, the phase flips about every two seconds. Time beyond 2 is dropped
		// when m_sec resets to 0.
		if(m_sec >= CHANGE_SEC)
		{
			//モードを切り替える。
			m_mode = !m_mode;
			//時間を初期化する。
			m_sec = 0;

			//ギミックの見た目のみを更新する。
			UpdateGimmik();
		}

		//InstanceがなければマップUIを閉じる。
		if(!EventManager.IsInstance || !BattleManager.IsInstance)
		{
			// Close also clears m_isOpen, so the map has to be reopened with MINUS.
			Close();
			return;
		}

		//今、イベント中かバトル中だったら。
		if(EventManager.Instance.IsEvent || BattleManager.isAllStop())
		{
			// Only the tiles are hidden and m_isOpen stays true, so the map comes back on its own
			// once the event or battle ends.
			if(m_floorParent.activeSelf)
			{
				//フロア部分全体を閉じる。
				m_floorParent.SetActive(false);
			}
		}
		else
		{
			if(false == m_floorParent.activeSelf)
			{
				//フロア部分を表示する。
				m_floorParent.SetActive(true);
			}
		}

		//マップ上のフロアが切り替わっていたら。
		if(isMapUpdate)
		{
			//ミニマップの表示を変更する。
			MiniMapUpdate(playerIndexX, playerIndexY);
		}
	}

	/// <summary>
	/// ミニマップを更新する。
	/// </summary>
	/// <param name="playerX">プレイヤーの現在のX。</param>
	/// <param name="playerY">プレイヤーの現在のY。</param>
	private void MiniMapUpdate(int playerX, int playerY)
	{
		//マップの中心にあるのは床かどうか確認する。
		if(StageFloorDB.Instance[playerY, playerX] == 0)
		{
			//もし、床ではないということは何かのバグなので早期リターンする。
			return;
		}

		for(int i = 0; i < m_tiles.Length; i++)
		{
			//方向指定。
			int positonY = i / m_miniMapWidth;
			// With the defaults, tile 0 shows floor (playerX − 5, playerY − 5) and tile 55 shows
			// the player's own floor.
			int positionX = i % m_miniMapWidth;
			//プレイヤーのいる領域もしくはマップ外と判断されるのは、0.0.0.0であって欲しい。
			int currentX = playerX + (positionX - m_centorX);
			int currentY = playerY + (positonY - m_centorY);

			// Visited floors are drawn half-transparent blue. Unvisited cells and cells that are
			// not floors switch to fully transparent below.
			Color tileCurrentColor = new Color(0, 0, 1, 0.5f);

			//もし、今見ているところが床だったなら。
			if(StageFloorDB.Instance[currentY, currentX] != 0)
			{
				//サボーターからその領域の状態を取ってくる。
				byte status = SaveData.m_playSaveData.GetDisruptSituationStage(currentX, currentY);

				//もし、無条件開示されていなかったら。
				if((status & (byte)Constants.StageFloorParam.UseFloor) == 0)
				{
					//無条件に自動開示されるビットを0b00000001に変更する。
					status |= (byte)Constants.StageFloorParam.UseFloor;
					//透明に書き換える。
					tileCurrentColor = new Color(0, 0, 0, 0);
				}
				// The UseFloor bit added above exists only in this local copy and is never written
				// back to the save data.
				m_tiles[i].SetDirectionImage(status);
			}
			else
			{
				//マップ外の場合。0.0.0.0として扱う。
				//透明に書き換える。
				tileCurrentColor = new Color(0, 0, 0, 0);
				m_tiles[i].SetDirectionImage(1);
			}

			//もし、真ん中であれば……
			if(positonY == m_centorY && positionX == m_centorX)
			{
				//プレイヤーがいる所の色にする。
				m_tiles[i].SetDirectionColor(m_playerColor);
			}
			else
			{
				// The central tile is skipped here, so its player colour is never overwritten.
				m_tiles[i].SetDirectionColor(tileCurrentColor);
			}
		}

		//ギミックに関するステータスを全体更新する。
		UpdateGimmik();
	}

	//これはギミック用に、trueとfalseを交互に切り替えるところ。
	private bool m_mode = false;
	//これは経過時間を記録するところ。
	private float m_sec = 0;

	/// <summary>
	/// ギミック部分のステータスを更新する。
	/// </summary>
	private void UpdateGimmik()
	{
		for(int i = 0; i < m_tiles.Length; i++)
		{
			// Every tile receives the same phase, so all gimmicks blink in step.
			m_tiles[i].ChangeShowGimmick(m_mode);
		}
	}
}
