/*
 * Runs a boss enemy whose behaviour is built from a list of modifiers, and every feature checks
 * that list through HasModifier. OnAwake fills the list, either by drawing from the pool or by
 * copying the static instance's list, and Save/LoadProperties store it by name. OnStart builds the
 * hat, effects, minions, the twin link and the shields. OnUpdate drives the timed behaviours from
 * a private clock, and OnChangedHP and OnHit react to damage. Twins share damage and swap a shield
 * between them, and the Pants modifier runs a staged fight through pantsMode and statue
 * possession. OnKilled ends the encounter, and only the non-twin boss clears enemies, hides the
 * boss bar and plays the end fanfare.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class EpicBoss : EpicEnemy {
    protected override bool boss {
        get {
            return true;
        }
    }
    
    /// <summary>
    /// The boss takes damage only while shieldEnabled is false, so the Shielder timer and the Twins
    /// hit counter open and close its vulnerable windows by toggling that flag.
    /// </summary>
    protected override bool vulnerable {
        get {
            return !shieldEnabled;
        }
    }
    
    /// <summary>
    /// Save and load store these members by name through ToString and Enum.Parse, so renaming a
    /// member makes older saved names fail to parse.
    /// </summary>
    public enum Modifier {
        Titan,
        BombThrower,
        Minions,
        Summoner,
        Twins,
        Enrager,
        Destructor,
        Shielder,
        Vampire,
        Wizard,
        MeteorStormer,
        HitpointsToSize,
        Pants
    }
    
    /// <summary>
    /// Read only by HasModifier, when the debugger's single-modifier mode replaces the whole list
    /// with this one value.
    /// </summary>
    public Modifier modifier;
    /// <summary>
    /// RandomizeModifiers draws this many entries without replacement, so it must not exceed
    /// modifierPool's length.
    /// </summary>
    public int modifierCount = 1;
    public Modifier[] modifierPool;
    public GameObject deathEffect;
    
    public string nameId;
    
    /// <summary>
    /// Bones at the two ends of the twin beam, looked up by properties.twinsLineBone on the second
    /// twin only.
    /// </summary>
    private Transform twinsTransform;
    private Transform twinsTransformOther;
    public LineRenderer beamPrefab;
    private LineRenderer beam;
    
    /// <summary>
    /// Damage counted while this twin is unshielded; reset to zero once it reaches
    /// properties.twinsImmunityHits.
    /// </summary>
    private int hitsSustained;
    /// <summary>
    /// Set on the second twin and on spawned minions, which then skip the boss bar, the fanfare,
    /// clearing exists and saving or loading modifiers.
    /// </summary>
    private bool isTwin;
    
    /// <summary>
    /// Advanced only in OnUpdate after the level starts and while the boss is alive; every interval
    /// timer below is compared against it, so the timers pause during the intro.
    /// </summary>
    private float timeElapsed;
    
    private float lastBomb;
    private float lastEnemy;
    private float lastShieldSwitch;
    private float lastEnragerIncrease;
    
    private GameUI gameUI;
    
    private ExplodeItems exploder;
    
    private EpicBoss myTwin;
    
    private bool shieldEnabled;

    private BossModifierProperties properties;
    /// <summary>
    /// Set in OnAwake and cleared only when a non-twin boss is killed.
    /// </summary>
    public static bool exists;
    
    /// <summary>
    /// Index of the next entry in properties.enragerModifiers; after each increment it is also the
    /// 1-based number of the phase just applied.
    /// </summary>
    private int currentEnragerPhase;
    /// <summary>
    /// Scale x and size stat captured in OnStart, used as the full-health ends of the
    /// HitpointsToSize and Enrager interpolations.
    /// </summary>
    private float originalSize;
    private float originalEntitySize;
    
    private GameObject shield;
    private GameObject enragerEffect;
    
    private EpicBoss.Modifier[] modifiers;
    
    /// <summary>
    /// Set by the first Twins boss in OnStart; any boss that awakes while it is set copies its
    /// modifiers instead of drawing new ones.
    /// </summary>
    private static EpicBoss instance;
    
    private float lastTimeInvisible;
    private bool isInvisible;
    
    /// <summary>
    /// Pants fight stage: 0 and 2 spawn helpers, 1 walks to a statue to possess it, and 2 or 3 come
    /// from 1 plus the current statue index.
    /// </summary>
    private int pantsMode;
    
    /// <summary>
    /// Hides every renderer found on the boss and leaves the spawned deathEffect in its place.
    /// </summary>
    private void DeathSplat() {
        foreach(Renderer renderer in transform.FindComponents<Renderer>()) {
            renderer.enabled = false;
        }
        Instantiate(deathEffect, transform.position, Quaternion.Euler(0,0,0));
    }
    
    /// <summary>
    /// Under Pants the wait overlaps PantsKilled's slow motion, and WaitForSeconds counts scaled
    /// time, so it lasts longer in real time.
    /// </summary>
    private IEnumerator EndFanfare() {
        if(HasModifier(Modifier.Pants)) {
            yield return new WaitForSeconds(4);
        }
        
        // This local shadows the field; the rain prefab gets its own ExplodeItems, while the
        // amount comes from the boss's own exploder via this.exploder.
        ExplodeItems exploder = ((GameObject)Instantiate(Resources.Load("Prefabs/Objects/epic_gold_rain"), RandomTilemap.instance.GetTile(2,1).transform.position + new Vector3(-0.5f, 3, 0), Quaternion.identity)).GetComponent<ExplodeItems>();
        MusicPlayer.Play(EpicData.epicInstance.endFanfare, false, false);
        exploder.spawnDelay = 0.1f;
        exploder.spawnOverTime = true;
        exploder.spawnSmaller = true;
        exploder.distance = 1.95f;
        int amount = this.exploder.GetAmount(1);
        exploder.Explode(amount);
        yield return new WaitForSeconds(0.5f);
        (UIBase.instance as GameUI).ShowBigFloater(CurrentGameData.instance.locationCompletionText);
        yield return new WaitForSeconds(1);
        // This waits for the boss's own FloatDown but only starts the twin's, so the quest
        // completes without waiting for the twin.
        yield return StartCoroutine(FloatDown());
        if (myTwin!=null){
            myTwin.StartCoroutine(myTwin.FloatDown());
        }
        EpicData.epicInstance.QuestCompleted(Strings.Get(nameId));
    }
    
    /// <summary>
    /// The teardown order matters: the beam and cube collider go first, then the non-twin ends the
    /// encounter, then shield, splat and rocks are cleared. The trap handler is completed before
    /// its traps are disabled, and base.OnKilled runs last.
    /// </summary>
    protected override float OnKilled() {
        if (beam!=null)
            Destroy(beam);
        GelatinousCubeCollider cubeCollider = transform.FindComponent<GelatinousCubeCollider>();
        if (cubeCollider!=null)
            cubeCollider.Killed();
        
        // Minions are also flagged isTwin, so killing one of them never ends the fight.
        if (!isTwin){
            EpicData.epicInstance.KillAllEnemies();
            // The fanfare plays only if a player exists and is alive.
            if (GameData.instance.GetPlayer() != null && !GameData.instance.GetPlayer().isDead){
                StartCoroutine(EndFanfare());
            }
        
            exists = false;
            gameUI.PopBossBar(string.Empty, false);
        }
        
        if (shield != null) {
            Destroy(shield);
        }
        if (deathEffect != null){
            DeathSplat();
        }
        // Rocks are switched off here because SetFallingRocks(false) is still allowed after death,
        // while turning them on is refused.
        if (HasModifier(Modifier.MeteorStormer) || HasModifier(Modifier.Pants)) {
            SetFallingRocks(false);
        }
        if (HasModifier(Modifier.Pants)) {
            StartCoroutine(PantsKilled());
        }
        
        EpicQuestHandler handler = EpicData.epicInstance.GetQuestHandler();
        TrapsQuestHandler trapHandler = handler as TrapsQuestHandler;
        if (trapHandler != null){
            trapHandler.QuestCompleted();
        }
        // The achievement checks the player's hitpoints at the moment the boss dies, so it needs
        // exactly 1 HP.
        if (GameData.instance.GetPlayer() != null && GameData.instance.GetPlayer().hitpoints == 1) {
            SocialWrapper.CompleteAchivement("DW_EPIC_ADVENTURE_ONE_HP_BOSS");
        }
        if (trapHandler != null) {
            Debug.Log ("Disabling traps");
            trapHandler.DisableTraps();
        }
        return base.OnKilled();
    }
    
    /// <summary>
    /// With timeScale at 0.2 the one-second and two-second waits take about five and ten real
    /// seconds before normal speed returns. The achievement id is then built from the difficulty
    /// and permadeath settings.
    /// </summary>
    private IEnumerator PantsKilled() {
        Time.timeScale = 0.2f;
        yield return new WaitForSeconds(1);
        SoundManager.PlaySound(GameData.instance.GetPlayer().gameObject, "king-voice-hurr");
        yield return new WaitForSeconds(2);
        Time.timeScale = 1;
        
        string achievementString = "DW_EPIC_ADVENTURE_GAME_COMPLETED";
        if (EpicSettings.casual) {
            achievementString += "_CASUAL";
        } else {
            achievementString += "_HARD";
        }
        
        if (EpicSettings.permadeath) {
            achievementString += "_PERMADEATH";
        }
        SocialWrapper.CompleteAchivement (achievementString);
    }
    
    /// <summary>
    /// For Twins, amount is negative for damage, so subtracting it adds the hit size. With
    /// twinsImmunityHits 10, hits of 4, 4 and 3 reach 11, the counter resets, and both twins
    /// toggle. This twin becomes shielded and the other becomes exposed. Hits only count while this
    /// twin is unshielded.
    /// </summary>
    protected override void OnChangedHP(int amount) {
        base.OnChangedHP(amount);
        if (amount < 0 && HasModifier(Modifier.Twins) && hitpoints > 0 && !shieldEnabled) {
            hitsSustained -= amount;
            if (hitsSustained >= properties.twinsImmunityHits) {
                hitsSustained = 0;
                SwitchShieldEnabled();
                myTwin.SwitchShieldEnabled();
            }
        }
        
        // For example, 30 of 120 HP gives 0.25, which feeds the size lerp, the Pants thresholds
        // and the boss bar.
        float percent = (float)hitpoints / maxHitpoints;
        if (HasModifier(Modifier.HitpointsToSize)) {
            // Size shrinks linearly with health: with minSize 0.5, originalSize 1.5 and half
            // health, the scale becomes 1.0. The Size stat follows the same curve.
            myTransform.localScale = Vector3.one * Mathf.Lerp(properties.minSize, originalSize, percent);
            SetStat("Size", Mathf.Lerp(properties.minEntitySize, originalEntitySize, percent).ToString());
            sizeCached = false;
        }
        
        // Each damage stage has a health threshold. Mode 0 switches below 75%, mode 2 below 50%
        // and mode 3 below 25%, and any other mode uses 0, which never triggers. Crossing a
        // threshold puts the boss in mode 1, which stops it targeting the player, sets steering to
        // Seek and makes it immune to characters. Mode 1 is skipped so the switch happens only
        // once per stage.
        if (HasModifier(Modifier.Pants) && pantsMode != 1) {
            EpicPantsTargeting targeting = GetComponent<EpicPantsTargeting>();
            float transition;
            if (pantsMode == 0)
                transition = 0.75f;
            else if (pantsMode == 2)
                transition = 0.5f;
            else if (pantsMode == 3)
                transition = 0.25f;
            else
                transition = 0;
            if (percent > 0 && percent < transition) {
                pantsMode = 1;
                targeting.SetTargetPlayer(false);
                ai.SetSteeringMode("Seek");
                canBeDamagedByCharacters = false;
            }
        }
        
        gameUI.UpdateBossBar(percent);
    }
    
    /// <summary>
    /// Each draw removes the chosen entry, so the result holds no repeats unless the pool itself
    /// repeats a modifier.
    /// </summary>
    private void RandomizeModifiers() {
        List<Modifier> mods = new List<Modifier>(modifierPool);
        modifiers = new Modifier[modifierCount];
        for (int i = 0; i < modifierCount; i++){
            int randomIndex = UnityEngine.Random.Range(0, mods.Count);
            modifiers[i] = mods[randomIndex];
            mods.RemoveAt(randomIndex);
        }
    }
    
    /// <summary>
    /// Only the main boss writes the list; twins and minions get theirs from instance when they
    /// awake.
    /// </summary>
    public override void SaveProperties(LevelProperties levelProperties) {
        base.SaveProperties(levelProperties);
        if (!isTwin) {
            levelProperties.bossModifiers = new string[modifiers.Length];
            for(int i = 0; i < modifiers.Length; i++){
                levelProperties.bossModifiers[i] = modifiers[i].ToString();
            }
        }
    }
    
    /// <summary>
    /// Enum.Parse throws on a name that is not a member of Modifier.
    /// </summary>
    public override void LoadProperties(LevelProperties levelProperties) {
        base.LoadProperties(levelProperties);
        if (!isTwin) {
            modifiers = new Modifier[levelProperties.bossModifiers.Length];
            for(int i = 0; i < modifiers.Length; i++){
                modifiers[i] = (Modifier)Enum.Parse(typeof(Modifier), levelProperties.bossModifiers[i]);
            }
        }
    }

    private void CopyModifiers(EpicBoss target) {
        modifiers = new Modifier[target.modifiers.Length];
        Array.Copy(target.modifiers, modifiers, modifiers.Length);
    }
    
    /// <summary>
    /// modifiers must already be filled by OnAwake, or LoadProperties for the main boss, before
    /// this runs, since the loop reads it directly.
    /// </summary>
    private bool HasModifier(Modifier modifier) {
        if (EpicDebugger.debug && EpicDebugger.instance.singleModifierBoss) {
            return this.modifier == modifier;
        }
        foreach(Modifier bossMod in modifiers) {
            if (modifier == bossMod)
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// A Twins boss sets instance in OnStart and then spawns its partner, so the partner's OnAwake
    /// sees instance and copies the same modifiers.
    /// </summary>
    protected override void OnAwake() {
        base.OnAwake();
        properties = GetComponent<BossModifierProperties>();
        if (instance == null) {
            RandomizeModifiers();
        } else {
            CopyModifiers(instance);
        }
        
        exists = true;
        MusicPlayer.PlayQueued(new AudioClip[]{EpicData.epicInstance.bossFanfare, EpicData.epicInstance.bossTheme});
    }
    
    /// <summary>
    /// An accepted hit also takes lastDamage from the twin, so damage to either twin lowers both.
    /// </summary>
    protected override bool OnHit(GameCharacter attacker) {
        bool res = base.OnHit(attacker);
        if (res && HasModifier(Modifier.Twins)) {
            myTwin.ReduceHP(lastDamage);
            myTwin.PlayHitAnimation(0.5f);
        }
        return res;
    }
    
    /// <summary>
    /// Original stat values are saved before the Titan stats are applied, and the stat cache is
    /// rebuilt afterwards. The turn-rate change casts controls directly, so it requires a
    /// SteeringAIControl at that point.
    /// </summary>
    public void InventoryLoaded() {
        properties.SaveOriginalValues();
        if (HasModifier(Modifier.Titan)) {
            properties.SetModifiedStats(properties.titanModifiers);
            float sizeMultiplier = properties.titanSizeMultiplier;
            transform.localScale = new Vector3(sizeMultiplier, sizeMultiplier, sizeMultiplier);
            ((SteeringAIControl)controls).turnRate *= properties.titanTurnRateMultiplier;
        }
        CacheStatValues();
    }
    
    protected override void OnOnDestroy() {
        base.OnOnDestroy();
    }
    
    protected override void LoadStats() {
        base.LoadStats();
        exploder = GetComponent<ExplodeItems>();
    }

    /// <summary>
    /// Called once when the twins link and then every frame from OnUpdate, so the beam tracks both
    /// bones.
    /// </summary>
    private void UpdateTwinsLine() {
        beam.SetPosition(0, twinsTransform.position);
        beam.SetPosition(1, twinsTransformOther.position);
    }
    
    
    /// <summary>
    /// The player is frozen until the last line has been spoken, and the boss bar is then swapped
    /// from the name shown in OnLevelStarted to the second Pants title.
    /// </summary>
    private IEnumerator PantsIntro() {
        GameData.instance.GetPlayer().Stop(true);
        SoundManager.PlaySound(gameObject, "pants-laugh");
        StartCoroutine(gameUI.Say(this, "Perish!"));
        yield return new WaitForSeconds(1.0f);
        SoundManager.PlaySound(GameData.instance.GetPlayer().gameObject, "king-voice-puzzled");
        GameData.instance.GetPlayer().PlayAnimation("surprised",0.1f);
        StartCoroutine(gameUI.Say(GameData.instance.GetPlayer(), "Trousers?!!"));

        yield return new WaitForSeconds(1.5f);
        yield return StartCoroutine(gameUI.Say(this, "Sweaty crotches no more!"));
        
        GameData.instance.GetPlayer().Stop(false);
        // Pop up the boss bar now
        gameUI.PopBossBar(Strings.Get("epicPants2"), true);
        yield return new WaitForSeconds(1.5f);
        
    }
    
    public override void OnLevelStarted(bool quickStart = false) {
        if (!isTwin) {
            gameUI.PopBossBar(Strings.Get(nameId), true);
        }
        if (HasModifier(Modifier.Pants)) {
            StartCoroutine(PantsIntro());
        }
        base.OnLevelStarted(quickStart);
        
    }

    /// <summary>
    /// gameUI is fetched here, so OnChangedHP, OnKilled and the Pants coroutines rely on OnStart
    /// having run.
    /// </summary>
    protected override void OnStart() {
        base.OnStart();
        gameUI = (GameUI)UIBase.instance;
        
        originalSize = transform.localScale.x;
        originalEntitySize = size;
        
        string[] modifierNames = new string[modifiers.Length];
        for(int i = 0; i < modifierNames.Length; i++){
            modifierNames[i] = modifiers[i].ToString();
        }

        DebugView.Set ("Boss Modifiers", String.Join(", ", modifierNames));
        gameUI.SetJourneyMeterVisible(false);

        if (HasModifier(Modifier.Wizard)) {
            myHat = EpicEnemyHat.Witch;
            InitializeHat();
        }
        
        if (HasModifier(Modifier.Enrager)) {
            if (properties.enragerEffect != null) {
                enragerEffect = (GameObject)Instantiate(properties.enragerEffect);
                enragerEffect.transform.parent = myTransform;
                enragerEffect.transform.localPosition = Vector3.zero;
            }
            skinnedMeshRenderer.material.color = properties.enragerTargetColor;
        }
        
        // Minion density is 1.5 for Pants minions and 0.2 otherwise. Each spawned enemy is cast
        // with as to EpicBoss and flagged isTwin, so the minion group must hold EpicBoss enemies,
        // or the next line fails on null.
        if (HasModifier(Modifier.Minions)) {
            RandomTilemap.instance.SpawnEnemies(properties.pantsMinions ? 1.5f : 0.2f, properties.minionsGroup, 0);
            foreach(EpicEnemy enemy in RandomTilemap.instance.GetLastSpawnedEnemies()) {
                enemy.visibleWhenInactive = true;
                enemy.startAsActive = false;
                (enemy as EpicBoss).isTwin = true;
                if (properties.pantsMinions){
                    enemy.rigidbody.isKinematic = true;
                }
            }
        }
        
        // The first Twins boss registers itself and requests one more spawn. The boss that starts
        // while instance is set becomes the twin. It links both ways, gets the beam between the
        // two bones, and drops its experience and items.
        if (HasModifier(Modifier.Twins)) {
            if (instance == null) {
                instance = this;
                RandomTilemap.instance.SpawnEnemies(0.2f, null, 1);
            } else {
                isTwin = true;
                myTwin = instance;
                instance.myTwin = this;
                beam = (LineRenderer)Instantiate(properties.beamPrefab);
                beam.transform.parent = transform.FindByName(properties.twinsLineBone);
                beam.transform.localPosition = Vector3.zero;
                beam.SetVertexCount(2);
                name += " Twin";
                exploder.onDeathExperience = 0;
                twinsTransform = transform.FindByName(properties.twinsLineBone);
                twinsTransformOther = myTwin.transform.FindByName(properties.twinsLineBone);
                exploder.items = null;
                UpdateTwinsLine();
            }
        }
        
        if (HasModifier(Modifier.Destructor)) {
            EpicData.epicInstance.SetQuestHandler(properties.destructorHandler);
        }
    
        // The main boss starts unshielded and the twin shielded, and the Twins swap toggles both
        // together, so exactly one twin is shielded at a time. Without a shieldPrefab no shield
        // object exists and shieldEnabled keeps its default.
        if (HasModifier(Modifier.Shielder) || HasModifier(Modifier.Twins)) {
            if (properties.shieldPrefab != null){
                shield = (GameObject)Instantiate(properties.shieldPrefab);
                shield.transform.parent = myTransform;
                shield.transform.localPosition = Vector3.zero;
                
                if (!isTwin) {
                    SetShield(false);
                    shieldEnabled = false;
                } else {
                    shieldEnabled = true;
                    SetShield(true);
                }
            }
        }
    }

    private SteeringAIControl ai {
        get {
            return controls as SteeringAIControl;
        }
    }
    
    /// <summary>
    /// The flag flips even when there is no shield object, so vulnerability still alternates; only
    /// the visuals need the object.
    /// </summary>
    private void SwitchShieldEnabled() {
        shieldEnabled = !shieldEnabled;
        if (shield != null) {
            SetShield(shieldEnabled);
        }
    }
    
    /// <summary>
    /// A shielded boss is driven by TentacleControls, which is added on first use, and an
    /// unshielded one by its SteeringAIControl. The shield's particles are played or stopped if it
    /// has a ParticleSystem, otherwise the object is toggled. shield must be non-null here.
    /// </summary>
    private void SetShield(bool enable) {
        if (enable) {
            TentacleControls control= GetComponent<TentacleControls>();
            if (control == null) {
                control = gameObject.AddComponent<TentacleControls>();
            }
            SetControls(control);
        } else {
            SetControls(GetComponent<SteeringAIControl>());

        }

        ParticleSystem ps = shield.transform.FindComponent<ParticleSystem>();
        if (ps == null) {
            shield.SetActive(enable);
        } else {
            if (enable) {
                ps.Play();
            } else {
                ps.Stop();
            }
        }

    }

    /// <summary>
    /// Each damaging hit heals a fraction of max HP; for example 200 max HP at 0.05 heals 10, with
    /// a separate fraction in casual mode.
    /// </summary>
    protected override void DealtDamage(int damage) {
        base.DealtDamage(damage);
        if (HasModifier(Modifier.Vampire)) {
            RecoverHP(Mathf.RoundToInt(maxHitpoints * (EpicSettings.casual ? properties.casualVampireDrainAmount : properties.vampireDrainAmount)));
        }
    }
    
    /// <summary>
    /// Rocks can always be switched off but never on after death, and only for MeteorStormer or
    /// Pants. Turning them on installs a FallingRocksQuestHandler, replacing whatever handler is
    /// current, unless one is already present, in which case it just resumes dropping. Turning them
    /// off only pauses an existing one.
    /// </summary>
    private void SetFallingRocks(bool on) {
        if (isDead && on) {
            return;
        }
        if (!HasModifier(Modifier.MeteorStormer) && !HasModifier(Modifier.Pants)) {
            return;
        }
        FallingRocksQuestHandler handler = EpicData.epicInstance.GetQuestHandler() as FallingRocksQuestHandler;
        if (on) { 
            if (handler == null) {
                EpicData.epicInstance.SetQuestHandler("FallingRocksQuestHandler");
            } else {
                handler.dropRocks = true;
            }
        } else {
            if (handler != null) {
                handler.dropRocks = false;
            }
        }
    }
    
    
    /// <summary>
    /// Together with Disappear below, this makes rocks fall from the boss vanishing until its next
    /// attack.
    /// </summary>
    public override void OnAttack(int attackIndex) {
        base.OnAttack(attackIndex);
        SetFallingRocks(false);
    }
    
    public override void Disappear(bool completely, bool runEvents) {
        SetFallingRocks(true);
        base.Disappear(completely, runEvents);
    }
    
    /// <summary>
    /// base.OnUpdate still runs for a dead boss, but none of the modifier logic below does.
    /// </summary>
    protected override void OnUpdate() {
        if (!levelStarted) {
            return;
        }
        base.OnUpdate();
        if (isDead) {
            return;
        }
        timeElapsed += Time.deltaTime;
        
        if (HasModifier(Modifier.BombThrower) && timeElapsed - lastBomb > properties.bombInterval) {
            exploder.SpawnCustomItems(1, properties.bombPrefab);
            lastBomb = timeElapsed;
        }
        
        // The cap allows a spawn while monsters is at most maxSimultaneousSummons; with a max of
        // 3, a spawn happens at 3 monsters but not at 4. lastEnemy is reset even when capped, so
        // the next try waits a full interval. Summons are started by hand because they arrive
        // after the level start.
        if (HasModifier(Modifier.Summoner)) {
            if (!EpicDebugger.debug || !EpicDebugger.instance.disableSummoning) {
                if (timeElapsed - lastEnemy > properties.summonerInterval) {
                    if (GameData.instance.monsters < properties.maxSimultaneousSummons + 1) {
                        RandomTilemap.instance.SpawnEnemies(2, properties.summonerGroup, 0);
                        foreach(EpicEnemy enemy in RandomTilemap.instance.GetLastSpawnedEnemies()) {
                            enemy.OnLevelStarted(false);
                        }
                    } else {
                        Debug.Log("Max summons already in play");
                    }
                    lastEnemy = timeElapsed;
                }
            }
        }
        
        if (HasModifier(Modifier.Shielder) && timeElapsed - lastShieldSwitch > properties.shieldInterval) {
            lastShieldSwitch = timeElapsed;
            SwitchShieldEnabled();
        }
        
        // Phases stop after the last entry of enragerModifiers. Each phase applies its stats,
        // rebuilds the stat cache and starts a colour and size blend toward the new phase number.
        if (HasModifier(Modifier.Enrager) && timeElapsed - lastEnragerIncrease > properties.enragerInterval && currentEnragerPhase < properties.enragerModifiers.Length) {
            properties.SetModifiedStats(properties.enragerModifiers[currentEnragerPhase++]);
            CacheStatValues();
            StartCoroutine(LerpToPhase(currentEnragerPhase));
            lastEnragerIncrease = timeElapsed;
        }
        
        if (HasModifier(Modifier.Twins) && beam!=null){
            UpdateTwinsLine();
        }
        
        
        // Visible and invisible spells are both timed from lastTimeInvisible. VampireDisappear
        // sets isInvisible before its first yield, so it is not started twice. Reappearing needs
        // both elapsed time and the target inside swing range.
        if (HasModifier(Modifier.Vampire)) {
            float visibleStartTime = properties.stayVisibleTime;
            float invisibleStartTime = properties.stayInvisibleTime;
            if (!isInvisible) {
                // If the vampire is visible, hide after the interval
                if (timeElapsed - lastTimeInvisible > visibleStartTime && !isAttacking) {
                    StartCoroutine(VampireDisappear());
                }
            } else {
                // Time to attack again
                if (timeElapsed - lastTimeInvisible > invisibleStartTime && 
                        IsWithinRange(GetComponent<BaseTargeting>().GetTarget(), GetStatAsFloat("Swing Range")) &&
                         IsWithinRange(GetComponent<BaseTargeting>().GetTarget(), 0)) {
                    lastTimeInvisible = timeElapsed;
                    isInvisible = false;
                    StartCoroutine(VampireAttack());
                }
            }
        }
        
        // In modes 0 and 2 a helper spawns every 3.5 seconds while fewer than 7 monsters exist;
        // mode 0 spawns stealers and mode 2 spawns suiciders.
        if (HasModifier(Modifier.Pants)) {
            if ((pantsMode == 0) || (pantsMode == 2)) {
                if (timeElapsed - lastEnemy > 3.5f && GameData.instance.monsters < 7) {
                    if (pantsMode == 0) {
                        exploder.SpawnMonster("Blockold Stealer");
                    }
                    if (pantsMode == 2) {
                        exploder.SpawnMonster("Blockold Suicider");
                    }
                    lastEnemy = timeElapsed;
                }
            }
                    
            // The statue counts as reached within 0.25 units on the ground plane, which is the
            // 0.0625 squared-distance check. The boss then stops moving, turns off physics and
            // collision, and snaps onto the statue at its own height and facing.
            if (pantsMode == 1) {
                
                EpicPantsTargeting targeting = GetComponent<EpicPantsTargeting>();
                
                EpicEnemy target = targeting.GetTarget<EpicEnemy>();
                if (target != null) {
                    Vector3 diff = cachedPosition - target.cachedPosition;
                    diff.y = 0;
                    if (diff.sqrMagnitude < 0.25f * 0.25f) {
                        canMove = false;
                        rigidbody.isKinematic = true;
                        GetComponent<Collider>().enabled = false;
                        StartCoroutine(PossessStatue(target, targeting));
                        
                        Vector3 statuePos = target.cachedPosition;
                        statuePos.y = cachedPosition.y;
                        myTransform.rotation = target.transform.rotation;
                        myTransform.position = statuePos;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// The statue sinks from its height to 0.1 over about one second of scaled time before the
    /// handover. The statue is cast to EpicBoss for its nameId, and the bar shows full for it. No
    /// yield follows SetActive(false), so the last two calls still run in this frame.
    /// </summary>
    private IEnumerator PossessStatue(EpicEnemy target, EpicPantsTargeting targeting) {
        float startPos = target.cachedPosition.y;
        float t = 0;
        while (t < 1) {
            Vector3 pos = target.cachedPosition;
            pos.y = Mathf.Lerp(startPos, 0.1f, t);
            target.transform.position = pos;
            yield return null;
            t += Time.deltaTime;
        }
        
        isActive = false;
        target.SetTexture(properties.pantsStatueActiveTexture);
        gameUI.PopBossBar(Strings.Get((target as EpicBoss).nameId), true);
        gameUI.UpdateBossBar(1);
        SetFallingRocks(false);
        target.rigidbody.isKinematic = false;
        targeting.PossessedStatue();
        target.canBeDamagedByCharacters = true;
        target.Activate(0);
        GameData.instance.GetPlayer().Stop(false);
        gameObject.SetActive(false);
        target.Possess(this);
        GetComponent<SteeringAIControl>().ResetTarget();
    }
    
    /// <summary>
    /// Spawns three stealers half a second apart, then kills this boss two seconds later.
    /// </summary>
    private IEnumerator SpawnBlockolds() {
        for(int i = 0; i < 3; i++) {
            exploder.SpawnMonster("Blockold Stealer");
            yield return new WaitForSeconds(0.5f);
        }
        yield return new WaitForSeconds(2);
        Die(false);
    }
    
    /// <summary>
    /// The boss resumes when a possessed statue dies. Health pickups scale with the player: with 12
    /// max HP, casual spawns 9 and hard spawns 3, truncated toward zero. The boss flees while
    /// targeting the player, pantsMode becomes 1 plus the statue index, and mode 3 brings back the
    /// falling rocks.
    /// </summary>
    public override void OnPossessedDied() {
        if (GameData.instance.GetPlayer() == null)
            return;
        base.OnPossessedDied();
        // Start the pants boss fight
        
        gameUI.PopBossBar(Strings.Get("epicPants2"), true);
        EpicPantsTargeting targeting = GetComponent<EpicPantsTargeting>();
        gameUI.UpdateBossBar((float)hitpoints/(float)maxHitpoints);
        int playerMaxHP = GameData.instance.GetPlayer().maxHitpoints;

        int amount = (int)(EpicSettings.casual ? 0.75f * playerMaxHP : 0.25f * playerMaxHP);
        exploder.SpawnCustomItems(amount, "Prefabs/Collectibles/collectible_hp_small");
        
        isActive = true;
        canMove = true;
        canBeDamagedByCharacters = true;
        targeting.SetTargetPlayer(true);
        ai.SetSteeringMode("Flee");
        pantsMode = 1 + targeting.GetCurrentStatue();
        rigidbody.isKinematic = false;
        GetComponent<Collider>().enabled = true;
        if (pantsMode == 3) {
            SetFallingRocks(true);
        }
    }
    
    /// <summary>
    /// The boss stops short of its target with attacks off, then vanishes after half a second.
    /// Disappear also starts falling rocks for MeteorStormer or Pants.
    /// </summary>
    private IEnumerator VampireDisappear() {
        SteeringAIControl ai = GetComponent<SteeringAIControl>();
        ai.stopBeforeTarget = true;
        ai.disableAttacking = true;
        lastTimeInvisible = timeElapsed;
        isInvisible = true;
        
        // The time it takes the vampire to blink in and out of existence
        yield return new WaitForSeconds(0.5f);
        Disappear(true, true);
        
        yield return new WaitForSeconds(1.0f);
    }
    
    /// <summary>
    /// The boss idles and turns toward its target, waits a frame, then re-enables attacking and
    /// enters the attack phase. After half a second it becomes hittable again and moves from the
    /// UndergroundCharacters layer back to Characters.
    /// </summary>
    private IEnumerator VampireAttack() {
        ai.Idle(0.5f);
        controller.SetLookRotation(Quaternion.LookRotation(GetComponent<BaseTargeting>().GetTarget().cachedPosition - cachedPosition));
        yield return null;
        ai.disableAttacking = false;
        sequencer.SetCurrentPhase(CharacterEvent.Attack);
        
        yield return new WaitForSeconds(0.5f);
        SetHittable(true);

        gameObject.ChangeLayersRecursively("UndergroundCharacters", "Characters");
        ai.stopBeforeTarget = false;
    }
    
    /// <summary>
    /// With 4 enrager phases and phase 2, the colour multiplier blends from 0.25 to 0.5. The scale
    /// moves from its current value to Lerp(originalSize, enragerSizeMultipler, 0.5), so
    /// originalSize 1 and a value of 2 give 1.5. Both blends take about one second. The shader
    /// float is skipped while the material is white, and the final values wait until it is not.
    /// </summary>
    private IEnumerator LerpToPhase(int phase) {
        
        float lastT = (phase - 1f) / properties.enragerModifiers.Length;
        float t = (float)phase / (float)properties.enragerModifiers.Length;
        float newT = t;
        

        float size = Mathf.Lerp(originalSize, properties.enragerSizeMultipler, t);
        float startSize = myTransform.localScale.x;

        t = 0;
        while(t < 1) {
            float currentMultiplier = Mathf.Lerp(lastT, newT, t);
            if (skinnedMeshRenderer.material.color != Color.white) {
                skinnedMeshRenderer.material.SetFloat("_ColorMultiplier", currentMultiplier);
            }
            

            float scale = Mathf.Lerp(startSize, size, t);
            myTransform.localScale = new Vector3(scale, scale, scale);
            yield return null;
            t += Time.deltaTime;
        }
        while(skinnedMeshRenderer.material.color == Color.white) {
            yield return null;
        }
        skinnedMeshRenderer.material.SetFloat("_ColorMultiplier", newT);
        myTransform.localScale = new Vector3(size, size, size);
    }
}
