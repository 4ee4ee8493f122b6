/*
 * Contract for drawing a spot: reset, render, text, flashes, hold and touch feedback.
 */
using UnityEngine;

public interface ISpotRenderer
{
  void Init();
  void ResetSpot();
  void ResetColor();
  void Render();
  float Size();
  void SetText(string text);
  void Flash(Color color);
  void MegaFlash(BigInteger reward);
  void HoldStart();
  void HoldEnd();
  void HoldUnlock();
  void Touch();
}
