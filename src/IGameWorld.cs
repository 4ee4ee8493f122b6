/*
 * Contract for a game world that can play its win.
 */
using UnityEngine;

public interface IGameWorld
{
  void PlayWin();
}
