/*
 * Serializable record holding two ints, ball and spot, plus BigInteger score and goal.
 */
using System;
using UnityEngine;

[Serializable]
public class GameStorageSpot
{
  public int ball, spot;
  public BigInteger score, goal;
}
