/*
 * Runs a wave quest. Enemies spawn one at a time on a timer while fewer than a cap are alive, and
 * a boss bar shows what fraction of the level's enemy group has been killed. Killing them all
 * completes the quest, drops a gold rain and hides the bar. OnStart must run before any kill is
 * counted, because it sets maxEnemies and gameUI.
 */
using UnityEngine;

public class EnemyWavesQuestHandler : EpicQuestHandler {

    private int enemiesKilledInCurrentWave = 0;
    private float waveInterval;
    private float timeElapsed = 0;
    private int maxSimultaneusEnemies = 6;
    private GameUI gameUI;
    private int currentEnemyIndex;
    private int maxEnemies;
    private int enemiesKilled;

    protected override void OnStart() {
        // This overrides the field initializer: the cap is 2 simultaneous enemies in casual mode
        // and 4 otherwise.
        maxSimultaneusEnemies = EpicSettings.casual ? 2 : 4;
        waveInterval = myQuest.GetParameter("Wave Interval");
        gameUI = (GameUI)UIBase.instance;
        gameUI.PopBossBar(Strings.Get("waves"), true, "ui_wave_bar.png");
        gameUI.UpdateBossBar(0f);
        LevelStructure.EnemyGroup group = LevelStructure.instance.FindEnemyGroup(CurrentGameData.instance.currentAdventure, 1, myQuest, false, true);
        maxEnemies = group.enemies.Count;    
    }

    public override void OnEnemyKilled(GameCharacter enemy) {
        base.OnEnemyKilled(enemy);
        // Cloned enemies are not counted, so only the group's own enemies fill the bar; 3 kills
        // out of 12 shows 0.25.
        if (!enemy.cloned) {
            enemiesKilled++;
            Debug.Log("Enemies Killed: " + enemiesKilled);
            gameUI.UpdateBossBar((float)enemiesKilled / maxEnemies);
            if (enemiesKilled == maxEnemies) {
                EpicData.epicInstance.QuestCompleted(null);

                ExplodeItems goldRain = ((GameObject)Instantiate(Resources.Load("Prefabs/Objects/epic_gold_rain"), RandomTilemap.instance.GetTile(2, 1).transform.position + new Vector3(-0.5f, myQuest.GetParameter("Gold Rain Height"), 0f), Quaternion.identity)).GetComponent<ExplodeItems>();
                goldRain.Explode(30);
                gameUI.PopBossBar(string.Empty, false, null);
            }
        }
    }

    private void SpawnWave() {
        RandomTilemap.instance.SpawnWaveEnemy(myQuest, 2f, currentEnemyIndex);
        currentEnemyIndex++;
        EpicEnemy[] spawned = RandomTilemap.instance.GetLastSpawnedEnemies();
        foreach(EpicEnemy e in spawned) {
            e.OnLevelStarted(true);
        }
    }

    public override void OnUpdate() {
        timeElapsed += Time.deltaTime;
        // The timer resets only when a spawn happens, so once the interval has passed, a blocked
        // spawn fires on the first frame the cap and player checks allow.
        if (timeElapsed > waveInterval && GameData.instance.monsters < maxSimultaneusEnemies && GameData.instance.GetPlayer() != null && !GameData.instance.GetPlayer().isDead) {
            timeElapsed = 0f;
            SpawnWave();
        }
    }

    protected override void OnQuestCompleted() {
    }
}
