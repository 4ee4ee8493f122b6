/*
 * Gives one game world, chosen by id 1 or 2, its own view of shared settings and saved progress.
 * The constructor picks that world's spot, ball and level arrays from GameSettings. Each progress
 * method branches on id to read or write the matching storage field, such as level or level2. Ball
 * levels feed a cached per-ball auto flag, which is rebuilt at construction and after each
 * upgrade. An upgrade also asks GameWorldManager to re-check the world unlock. SaveLevel snapshots
 * the current spots into storage and persists it, and LevelIsSaved and LevelSavedSpots read that
 * snapshot back.
 */
using UnityEngine;
using System.Numerics;
using System.Collections.Generic;
using System;
using System.Linq;

public class GameWorld : IGameWorld {

	public int id;

	SpotSettings[] spots;
	BallSettings[] balls;
	LevelSettings[] levels;
	CommonSettings settings;

	/// <summary>
	/// Per-ball auto flags, indexed by ball number. Index 0 is never set, because BallAutoUpdate
	/// starts at ball 1. The array starts empty, so BallAuto answers false until it is filled.
	/// </summary>
	bool[] ball_auto = new bool[]{};

	public GameWorld(int id) {
		this.id = id;

		if (id == 1) {
			spots = GameSettings.instance.spots1;
			balls = GameSettings.instance.balls1;
			levels = GameSettings.instance.levels1;
		}
		else if (id == 2) {
			spots = GameSettings.instance.spots2;
			balls = GameSettings.instance.balls2;
			levels = GameSettings.instance.levels2;
		}

		settings = GameSettings.instance.GetSettings(id);

		// Filled here so that BallAuto is correct right after construction, not only after the
		// first upgrade.
		BallAutoUpdate();
	}

	public void UpdateBackground() {
		if (isFirst()) {
			GameState.instance.background.GetComponent<SpriteRenderer>().sprite = GameWorldObjects.instance.firstBackground;
			GameState.instance.background.GetComponent<SpriteRenderer>().color = GameConstants.backgroundColor;
			GameState.instance.background.transform.localScale = new UnityEngine.Vector2(24f, 32f);
		}
		else if (isPlanets()) {
			GameState.instance.background.GetComponent<SpriteRenderer>().sprite = GameWorldObjects.instance.planetsBackground;
			GameState.instance.background.GetComponent<SpriteRenderer>().color = Color.white;
			GameState.instance.background.transform.localScale = new UnityEngine.Vector2(1f, 1f);
		}
	}

	public SpotSettings[] SpotSettings() {
		return spots;
	}
	public SpotSettings[] GetSpotPlaces() {
		return GameSettings.instance.GetSpotPlaces(spots);
	}
	public SpotSettings GetSpot(int id) {
		return GameSettings.instance.GetSpot(spots, id);
	}
	public LevelSettings GetLevel(int level) {
		return GameSettings.instance.GetLevel(levels, level);
	}
	public BallSettings[] BallSettings() {
		return balls;
	}
	public BallSettings[] GetPrimaryBalls() {
		return balls;
	}
	public BallSettings GetBall(int ball) {
		// The settings of the ball at its own level; GetBall(ball, level) takes an explicit level.
		int ball_level = BallLevel(ball);
		return GameSettings.instance.GetBall(balls, ball, ball_level);
	}
	public BallSettings GetBall(int ball, int level) {
		return GameSettings.instance.GetBall(balls, ball, level);
	}

	public int Level() {
		if (id == 1) {
			return GameState.instance.storage.level;
		}
		else if (id == 2) {
			return GameState.instance.storage.level2;
		}
		// An id other than 1 or 2 reads as level 0; the score, ball level and save methods below
		// fall back the same way.
		return 0;
	}
	public void NextLevel() {
		if (id == 1) {
			GameState.instance.storage.level += 1;
		}
		else if (id == 2) {
			GameState.instance.storage.level2 += 1;
		}
	}

	public BigInteger Score() {
		if (id == 1) {
			return GameState.instance.storage.scoreBI;
		}
		else if (id == 2) {
			return GameState.instance.storage.scoreBI2;
		}
		return 0;
	}

	public void AddScore(BigInteger points) {
		if (id == 1) {
			GameState.instance.storage.scoreBI += points;
		}
		else if (id == 2) {
			GameState.instance.storage.scoreBI2 += points;
		}
	}
	
	public int BallLevel(int ball) {
		if (id == 1) {
			return GameState.instance.storage.BallLevel(GameState.instance.storage.ball_levels, ball);
		}
		else if (id == 2) {
			return GameState.instance.storage.BallLevel(GameState.instance.storage.ball2_levels, ball);
		}
		return 0;
	}

	public void IncreaseBallLevel(int ball) {
		if (id == 1) {
			// Passed by ref so that storage can replace the array field itself, not just change
			// its elements.
			GameState.instance.storage.IncreaseBallLevel(ref GameState.instance.storage.ball_levels, ball);
		}
		else if (id == 2) {
			GameState.instance.storage.IncreaseBallLevel(ref GameState.instance.storage.ball2_levels, ball);
		}
		// The auto flags and the world unlock both depend on ball levels, so both are recomputed
		// after the level changes.
		BallAutoUpdate();
		GameWorldManager.UpdateUnlocked();
	}

	void BallAutoUpdate() {
		// Resize keeps the existing flags and matches the array length to the ball count. With 5
		// ball settings, indices 0 to 4 exist and balls 1 to 4 are recomputed.
		Array.Resize(ref ball_auto, balls.Length);
		for (int ball = 1; ball < ball_auto.Length; ball++) {
			int lvl = BallLevel(ball);
			// The auto level is read from the ball's settings at its current level. For example,
			// level 3 with auto_level 3 gives true, and level 2 gives false.
			ball_auto[ball] = (lvl >= GetBall(ball, lvl).auto_level);
		}
	}

	public bool BallAuto(int ball) {
		// A ball number at or beyond the cache length reads as not auto instead of throwing.
		if (ball_auto.Length > ball) {
			if (ball_auto[ball]) {
				return true;
			}
		}
		return false;
	}

	public void SaveLevel() {
		List<GameStorageSpot> spotsToSave = new List<GameStorageSpot>();
		// Only spots whose ShouldBeSaved is true are kept. Each one records its ball id, spot id,
		// score and goal.
		GameState.instance.spots.ForEach((Spot spot) => {
			if (spot.ShouldBeSaved()){
				GameStorageSpot storageSpot = new GameStorageSpot();
				storageSpot.ball = spot.ball.id;
				storageSpot.spot = spot.settings.id;

				storageSpot.score = spot.score;
				storageSpot.goal = spot.goal;

				spotsToSave.Add(storageSpot);
			}
		});

		if (id == 1) {
			// The level number is stored with the spots so that LevelIsSaved can tell whether the
			// snapshot belongs to the current level. After NextLevel it no longer matches.
			GameState.instance.storage.level_saved_id = Level();
			GameState.instance.storage.level_spots_v3 = spotsToSave.ToArray();
		}
		else if (id == 2) {
			GameState.instance.storage.level_saved_id2 = Level();
			GameState.instance.storage.level_spots2_v3 = spotsToSave.ToArray();
		}

		// The snapshot reaches persistent storage only through this call.
		GameState.instance.storage.Save();
	}
	public bool LevelIsSaved() {
		if (id == 1) {
			return GameState.instance.storage.level_saved_id == Level();
		}
		else if (id == 2) {
			return GameState.instance.storage.level_saved_id2 == Level();
		}
		return false;
	}
	public GameStorageSpot[] LevelSavedSpots() {
		if (id == 1) {
			return GameState.instance.storage.level_spots_v3;
		}
		else if (id == 2) {
			return GameState.instance.storage.level_spots2_v3;
		}
		return null;
	}
	
	public bool isFirst() {
		return id == 1;
	}

	public bool isPlanets() {
		return id == 2;
	}
	public CommonSettings Settings() {
		return settings;
	}

	public void PlayWin() {
		GameState.instance.GetComponent<SoundManager>().PlayWin(id);
	}

	public string MessageNewColor() {
		// The message key is built from the id, so world 2 asks for "world2_new_color".
		return GameSettings.instance.GetMessage("world" + id + "_new_color");
	}
	
	/// <summary>
	/// The level number is submitted as the score on this world's leaderboard.
	/// </summary>
	public void GameCenterSaveLevel(int level) {
		if (id == 1) {
			GameCenterManager.SaveScore("LEADERBOARD_WORLD1_ID", level);
		}
		else if (id == 2) {
			GameCenterManager.SaveScore("LEADERBOARD_WORLD2_ID", level);
		}
	}
	/// <summary>
	/// Only balls 10 and 20 grant an achievement; any other ball number reports nothing.
	/// </summary>
	public void GameCenterSaveBall(int ball) {
		if (id == 1) {
			if (ball == 10) {
				GameCenterManager.SaveAchievement("ACHIEVEMENT_WORLD1_BALL10_ID");
			}
			else if (ball == 20) {
				GameCenterManager.SaveAchievement("ACHIEVEMENT_WORLD1_BALL20_ID");
			}
		}
		else if (id == 2) {
			if (ball == 10) {
				GameCenterManager.SaveAchievement("ACHIEVEMENT_WORLD2_BALL10_ID");
			}
			else if (ball == 20) {
				GameCenterManager.SaveAchievement("ACHIEVEMENT_WORLD2_BALL20_ID");
			}
		}
	}
}
