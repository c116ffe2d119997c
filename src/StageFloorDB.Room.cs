using System.Collections.Generic;
using UnityEngine;

public partial class StageFloorDB
{
  /// <summary>
  /// 部屋の範囲を配列の番号で返す
  /// The room is every non-zero cell reached from the cell under worldPos through the Root
  /// passage bits (RootUp to the row above, RootDown below, RootLeft and RootRight beside);
  /// indexMin/indexMax are its bounding box as (column, row). An outside cell (0) is its own room.
  /// </summary>
  public void GetRoomSize(Vector2 worldPos, out Vector2 indexMin, out Vector2 indexMax)
  {
    int startX = GetFloorIndexX(worldPos.x);
    int startY = GetFloorIndexY(worldPos.y);
    indexMin = new Vector2(startX, startY);
    indexMax = indexMin;

    if (!isFloorCell(startY, startX))
    {
      return;
    }

    var visited = new bool[FLOOR_WIDTH * FLOOR_HEIGHT];
    var open = new Stack<int>();
    visited[startY * FLOOR_WIDTH + startX] = true;
    open.Push(startY * FLOOR_WIDTH + startX);

    while (open.Count > 0)
    {
      int cell = open.Pop();
      int y = cell / FLOOR_WIDTH;
      int x = cell % FLOOR_WIDTH;
      indexMin = Vector2.Min(indexMin, new Vector2(x, y));
      indexMax = Vector2.Max(indexMax, new Vector2(x, y));

      var floor = this[y, x];
      if ((floor & (byte)Constants.StageFloorParam.RootUp) != 0) { visitRoomCell(y - 1, x, visited, open); }
      if ((floor & (byte)Constants.StageFloorParam.RootDown) != 0) { visitRoomCell(y + 1, x, visited, open); }
      if ((floor & (byte)Constants.StageFloorParam.RootLeft) != 0) { visitRoomCell(y, x - 1, visited, open); }
      if ((floor & (byte)Constants.StageFloorParam.RootRight) != 0) { visitRoomCell(y, x + 1, visited, open); }
    }
  }

  /// <summary>
  /// Queues a neighbour cell once, if it is inside the stage.
  /// </summary>
  private void visitRoomCell(int y, int x, bool[] visited, Stack<int> open)
  {
    if (!isFloorCell(y, x) || visited[y * FLOOR_WIDTH + x])
    {
      return;
    }

    visited[y * FLOOR_WIDTH + x] = true;
    open.Push(y * FLOOR_WIDTH + x);
  }

  /// <summary>
  /// A cell of this floor inside the grid and not 0 (InStageArea asks the loaded Instance
  /// instead).
  /// </summary>
  private bool isFloorCell(int y, int x)
  {
    return 0 <= y && y < FLOOR_HEIGHT && 0 <= x && x < FLOOR_WIDTH && this[y, x] != 0;
  }
}
