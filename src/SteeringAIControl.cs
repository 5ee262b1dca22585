/*
 * Steers an enemy on the tile grid toward, away from or around its target and returns an x-z
 * movement vector each frame. OnGetMovementVector is the entry point. It first stops the character
 * when there is no usable target, then runs an idle/action cycle. At most once per
 * targetUpdateDelay seconds it raycasts toward the target and asks the current SteeringMode's Do*
 * method for a new desiredDirection, built from RandomTilemap grid paths and the vector helpers
 * Seek, Flee, Pursuit and Arrive. Every frame GetFinalMoveDirection turns the remembered heading
 * lastVector toward desiredDirection at a limited rate. FleeUnderGaze can start a timed charge,
 * which a coroutine undoes unless InterruptCharge runs first.
 */
using UnityEngine;
public class SteeringAIControl : EpicEnemyControls
{
    private GameCharacter target;

    private GameObject nextTargetTile;

    private GameObject targetTile;

    private GameObject myTile;

    public Vector3 offset;

    public SteeringMode startingSteeringMode;

    private SteeringMode currentSteeringMode;

    /// <summary>
    /// Chance per charge check of starting a charge in FleeUnderGaze, loaded from the "Charge
    /// Probability" stat with default 0, which never triggers because Random.value &lt; 0 is never
    /// true.
    /// </summary>
    private float chargeProbability;

    /// <summary>
    /// Set by InterruptCharge so that the pending ReturnToSteeringModeAfter coroutine leaves the
    /// interrupting mode in place; the coroutine clears it again.
    /// </summary>
    private bool chargeInterrupted;

    private float timeElapsedSinceLastChargeCheck;

    public bool lookAtPlayerWhenIdle;

    public float predictionLength = 2f;

    /// <summary>
    /// Divisor used by Arrive; OnAwake overwrites it from the "Threshold" stat, whose default is 0.
    /// </summary>
    private float slowingDistance = 1f;

    public float velocityThreshold = 0.05f;

    /// <summary>
    /// Read once in OnAwake from the target's "Movement Speed" stat (1 when there is no target) and
    /// used only by PredictPosition.
    /// </summary>
    private float targetMovementSpeed;

    public float viewAngle = 60f;

    public float chargeCheckInterval = 1f;

    private float actionElapsed;

    private float idleElapsed;

    /// <summary>
    /// Lengths in seconds of the current Seek phase and idle phase, drawn between the min/max
    /// Action and Idle times.
    /// </summary>
    private float nextActionLength;

    private float nextIdleLength;

    private bool idle;

    private bool isCharging;

    /// <summary>
    /// The heading output last frame; GetFinalMoveDirection rotates it toward desiredDirection, and
    /// after a turn slowdown it can be shorter than unit length.
    /// </summary>
    private Vector2 lastVector = Vector2.zero;

    public bool slowDownWhenTurning = true;

    /// <summary>
    /// Refreshed only on target updates; between updates the character keeps steering toward the
    /// same desired direction.
    /// </summary>
    private Vector2 desiredDirection;

    /// <summary>
    /// Seconds since the last target update. A Do* method that reads it during an update sees the
    /// full interval that just elapsed, which is how the charge and repath timers advance.
    /// </summary>
    private float timeElapsedSinceLastTargetUpdate;

    public float obstacleAvoidanceFactor = 0.2f;

    public bool idleAfterHit;

    public float turnRate = 90f;

    public float lineOfSightHeight = 0.3f;

    public float minIdleTime = 1f;

    public float maxIdleTime = 3f;

    public float minActionTime = 2f;

    public float maxActionTime = 4f;

    private float distanceToTargetSqr;

    /// <summary>
    /// Points from the target to this character, not the other way round.
    /// </summary>
    private Vector3 differenceToTarget;

    public float fleeDistance = 1.5f;

    public float targetUpdateDelay = 0.5f;

    /// <summary>
    /// Result of the line-of-sight raycast made on each target update; lastHit is read only while
    /// somethingAhead is true.
    /// </summary>
    private RaycastHit lastHit;

    private bool somethingAhead;

    private Point[] avoidPath;

    private Point[] seekPath;

    private float timeSinceLastPathUpdate;

    private Point lastTargetPoint;

    private int seekPathIndex;

    private Point targetPoint;

    private Point gameCharacterPoint;

    /// <summary>
    /// The last target tile found unblocked; it is chased instead while the target stands on a
    /// blocked tile.
    /// </summary>
    private Point lastAccessibleTargetPoint;

    public bool stopBeforeTarget;

    public float distanceFromTarget;

    public bool disableAttacking;

    public void ResetTarget()
    {
        target = null;
    }

    public SteeringMode steeringMode
    {
        get
        {
            return currentSteeringMode;
        }
        set
        {
            currentSteeringMode = value;
        }
    }

    /// <summary>
    /// Waits delay seconds, then restores mode and sets isCharging to chargeState. If a charge was
    /// interrupted meanwhile, it only consumes the interrupt flag and leaves the mode unchanged.
    /// </summary>
    private System.Collections.IEnumerator ReturnToSteeringModeAfter(SteeringMode mode, float delay, bool chargeState)
    {
        yield return new WaitForSeconds(delay);
        if (!chargeInterrupted)
        {
            currentSteeringMode = mode;
            isCharging = chargeState;
        }
        else
        {
            chargeInterrupted = false;
        }
    }

    /// <summary>
    /// Acts only while charging: it switches to mode, ends the charge and flags the pending
    /// coroutine so that it won't overwrite mode. Returns whether a charge was interrupted.
    /// </summary>
    public bool InterruptCharge(SteeringMode mode)
    {
        if (isCharging)
        {
            currentSteeringMode = mode;
            isCharging = false;
            chargeInterrupted = true;
            return true;
        }
        return false;
    }

    public override bool HasAlternativeLookDirection()
    {
        return lookAtPlayerWhenIdle && target != null;
    }

    public override Vector3 GetAlternativeLookDirection()
    {
        // Reads target without a null check; HasAlternativeLookDirection is true only when target
        // is set.
        return target.cachedPosition - gameCharacter.cachedPosition;
    }

    private Vector2 GetFinalMoveDirection(Vector2 desiredDirection)
    {
        // turnRate is in degrees per second, raised by half in turbo mode; RotateTowards takes
        // radians, so the rate is converted and scaled by the frame time.
        float turnSpeed = turnRate * (EpicDebugger.instance.turbo ? 1.5f : 1f);
        float angle = Vector2.Angle(lastVector, desiredDirection);
        float speedFactor = 1f;
        if (angle > 0f && slowDownWhenTurning)
        {
            // Turn slowdown: full speed up to a 10 degree difference, then 10/angle. For example,
            // a 40 degree turn gives 0.25 and a 90 degree turn about 0.11.
            speedFactor = Mathf.Clamp(10f / angle, 0f, 1f);
        }
        // With a magnitude step of 10, the length moves to desiredDirection's length when the two
        // differ by less than 10, before speedFactor is applied. The slowdown therefore does not
        // compound across frames.
        Vector2 rotated = (Vector2)(Vector3.RotateTowards((Vector3)lastVector, (Vector3)desiredDirection, Mathf.Deg2Rad * turnSpeed * Time.deltaTime, 10f) * speedFactor);
        lastVector = rotated;
        Vector3 rotatedRay = new Vector3(rotated.x, 0f, rotated.y);
        Vector3 desiredRay = new Vector3(desiredDirection.x, 0f, desiredDirection.y);
        Debug.DrawRay(transform.position, rotatedRay, Color.red);
        Debug.DrawRay(transform.position, desiredRay, Color.blue);
        return rotated;
    }

    private Vector2 CalculateDirectionToTarget()
    {
        Vector2 result;
        bool lineOfSightBlocked = false;
        // The line of sight counts as blocked only when the raycast hit something other than the
        // target itself.
        if (somethingAhead && lastHit.collider.gameObject != target.gameObject)
        {
            lineOfSightBlocked = true;
        }
        // Both positions are rounded to tile coordinates from x and z.
        targetPoint = new Point(Mathf.RoundToInt(target.cachedPosition.x), Mathf.RoundToInt(target.cachedPosition.z));
        gameCharacterPoint = new Point(Mathf.RoundToInt(gameCharacter.cachedPosition.x), Mathf.RoundToInt(gameCharacter.cachedPosition.z));
        bool targetTileBlocked = RandomTilemap.instance.IsBlocked(targetPoint.x, targetPoint.y);
        // A target that is close on the grid (sqrLength of at most 1, e.g. the same tile) and in
        // sight is steered at directly by Pursuit; otherwise a grid path is followed.
        if ((targetPoint - gameCharacterPoint).sqrLength > 1 || lineOfSightBlocked)
        {
            // A target on a blocked tile cannot be pathed to, so the last unblocked tile it stood
            // on is chased instead, if one is known.
            if (targetTileBlocked && lastAccessibleTargetPoint != null)
            {
                result = SeekTargetPoint(lastAccessibleTargetPoint);
            }
            else
            {
                result = SeekTargetPosition(target);
                if (!targetTileBlocked)
                {
                    // Only unblocked target tiles are remembered.
                    lastAccessibleTargetPoint = targetPoint;
                }
            }
        }
        else
        {
            result = Pursuit(target);
        }
        return result;
    }

    private Vector2 DoSeek()
    {
        return CalculateDirectionToTarget();
    }

    private Vector2 DoFlee()
    {
        // Squared values are compared to avoid a square root: with fleeDistance 1.5, the character
        // flees while the squared distance is under 2.25. Farther away it returns zero and the
        // character stands still.
        if (distanceToTargetSqr < fleeDistance * fleeDistance)
        {
            return Avoid(target);
        }
        return Vector2.zero;
    }

    private Vector2 DoFleeUnderGaze()
    {
        Vector2 direction = Vector2.zero;
        if (!isCharging)
        {
            // Advanced by the interval since the previous target update, because this runs once
            // per update rather than once per frame; the timer is held while charging.
            timeElapsedSinceLastChargeCheck += timeElapsedSinceLastTargetUpdate;
        }
        bool startCharge = false;
        if (timeElapsedSinceLastChargeCheck > chargeCheckInterval)
        {
            // At most one roll is made per chargeCheckInterval, and the timer resets whether or
            // not the roll succeeds.
            if (Random.value < chargeProbability)
            {
                startCharge = true;
            }
            timeElapsedSinceLastChargeCheck = 0f;
        }
        if (startCharge)
        {
            // A charge adds a timed Movement Speed modifier, switches to Seek and schedules the
            // return to FleeUnderGaze after the same duration with isCharging cleared. No
            // direction is produced this update, so desiredDirection stays zero until the next
            // one.
            float chargeDuration = gameCharacter.GetStatAsFloat("Charge Duration");
            StatModifierState statModifierState = gameCharacter.characterStates.Add<StatModifierState>(chargeDuration);
            statModifierState.stat = "Movement Speed";
            statModifierState.modifier = gameCharacter.GetStatAsFloat("Charge Speed");
            isCharging = true;
            steeringMode = SteeringMode.Seek;
            StartCoroutine(ReturnToSteeringModeAfter(SteeringMode.FleeUnderGaze, chargeDuration, false));
        }
        else
        {
            // differenceToTarget points from the target to this character, so a small angle to the
            // target's forward means the target faces it. The character flees while watched and
            // approaches otherwise.
            float angle = Vector3.Angle(differenceToTarget, target.transform.forward);
            DebugView.Set("Angle", angle.ToString("0.00"));
            if (angle < viewAngle)
            {
                direction = DoFlee();
            }
            else
            {
                direction = DoSeek();
            }
        }
        return direction;
    }

    private Vector2 DoEscape()
    {
        Vector2 result;
        // Heads straight, without a grid path, for the nearest exit point while the exit is open;
        // otherwise behaves like Flee.
        if (Exit.IsOpen())
        {
            Vector3 closestExitPoint = Exit.GetClosestExitPoint(gameCharacter.cachedPosition, true);
            result = Seek(closestExitPoint);
        }
        else
        {
            result = DoFlee();
        }
        return result;
    }

    private void DrawPath(Point[] path)
    {
        Point previousPoint = new Point(Mathf.RoundToInt(gameCharacter.cachedPosition.x), Mathf.RoundToInt(gameCharacter.cachedPosition.z));
        // Debug lines run from the character's tile through each path tile. previousPoint advances
        // only when both tiles exist, so a missing tile is bridged rather than drawn to.
        foreach (Point point in path)
        {
            GameObject previousTile = RandomTilemap.instance.GetTile(previousPoint);
            GameObject tile = RandomTilemap.instance.GetTile(point);
            if (previousTile != null && tile != null)
            {
                Debug.DrawLine(previousTile.transform.position, tile.transform.position);
                previousPoint = point;
            }
        }
    }

    protected override Vector2 OnGetMovementVector()
    {
        // The target is acquired lazily and stays cached until ResetTarget or SetSteeringMode.
        if (target == null)
        {
            target = targeting.GetTarget<GameCharacter>();
        }
        // No movement without a living target, during an attack, or for an enemy before its level
        // has started.
        if (target == null || target.isDead || attacking.isAttacking || ((gameCharacter as EpicEnemy).levelStarted == false && gameCharacter.enemy))
        {
            return Vector2.zero;
        }
        if (Application.isEditor)
        {
            if (avoidPath != null)
            {
                DrawPath(avoidPath);
            }
            if (seekPath != null)
            {
                DrawPath(seekPath);
            }
        }
        // Idle phase: the character stands still until nextIdleLength has passed and the target is
        // in aggro range. A length of 0 ends idling on the next frame regardless of range.
        if (idle)
        {
            idleElapsed += Time.deltaTime;
            if ((idleElapsed > nextIdleLength && IsTargetInAggroRange()) || nextIdleLength == 0f)
            {
                nextActionLength = Random.Range(minActionTime, maxActionTime);
                idle = false;
                // The heading restarts from the current facing, so the first turn is measured from
                // where the character looks.
                lastVector = new Vector2(transform.forward.x, transform.forward.z);
                idleElapsed = 0f;
            }
            return Vector2.zero;
        }
        // Only Seek runs the action timer, so the other modes never fall idle on their own.
        if (steeringMode == SteeringMode.Seek)
        {
            actionElapsed += Time.deltaTime;
            if (actionElapsed > nextActionLength)
            {
                idle = true;
                nextIdleLength = Random.Range(minIdleTime, maxIdleTime);
                actionElapsed = 0f;
            }
        }
        timeElapsedSinceLastTargetUpdate += Time.deltaTime;
        // Sensing and steering decisions run at most once per targetUpdateDelay seconds (about
        // twice a second at 0.5), while the turn smoothing below runs every frame.
        if (timeElapsedSinceLastTargetUpdate > targetUpdateDelay)
        {
            differenceToTarget = gameCharacter.cachedPosition - target.cachedPosition;
            distanceToTargetSqr = differenceToTarget.sqrMagnitude;
            Vector3 toTarget = target.cachedPosition - gameCharacter.cachedPosition;
            toTarget.y = 0f;
            // The ray starts lineOfSightHeight above the pivot and runs horizontally toward the
            // target; its first hit decides whether the view is blocked.
            Ray ray = new Ray(base.transform.position + Vector3.up * lineOfSightHeight, toTarget);
            somethingAhead = Physics.Raycast(ray, out lastHit);
            switch (steeringMode)
            {
                case SteeringMode.Seek:
                    desiredDirection = DoSeek();
                    break;
                case SteeringMode.Flee:
                    desiredDirection = DoFlee();
                    break;
                case SteeringMode.Escape:
                    desiredDirection = DoEscape();
                    break;
                case SteeringMode.FleeUnderGaze:
                    desiredDirection = DoFleeUnderGaze();
                    break;
            }
            timeElapsedSinceLastTargetUpdate = 0f;
        }
        return GetFinalMoveDirection(desiredDirection);
    }

    /// <summary>
    /// Repaths toward the tile furthest from the target at most once a second; while a path of two
    /// or more points exists, fleeWeight is 0, so only the next path tile is sought and the
    /// flee vector is ignored.
    /// </summary>
    private Vector2 Avoid(GameCharacter target)
    {
        EpicTile furthestTile = RandomTilemap.instance.GetFurthestTileFrom(target.cachedPosition).GetComponent<EpicTile>();
        Point location = new Point(Mathf.RoundToInt(gameCharacter.cachedPosition.x), Mathf.RoundToInt(gameCharacter.cachedPosition.z));
        // Called once per target update, so this adds the elapsed update interval rather than a
        // frame time.
        timeSinceLastPathUpdate += timeElapsedSinceLastTargetUpdate;
        if (timeSinceLastPathUpdate > 1f)
        {
            avoidPath = RandomTilemap.instance.GetPath(location, furthestTile.location);
            timeSinceLastPathUpdate = 0f;
        }
        Vector2 flee = Flee(target.cachedPosition);
        Vector2 fleePosition = new Vector2(flee.x + gameCharacter.cachedPosition.x, flee.y + gameCharacter.cachedPosition.z);
        // A flee component is mirrored when the resulting position falls outside x -0.5 to 4 or y
        // -0.5 to 3.
        if (fleePosition.x < -0.5f || fleePosition.x > 4f)
        {
            flee.x *= -1f;
        }
        if (fleePosition.y < -0.5f || fleePosition.y > 3f)
        {
            flee.y *= -1f;
        }
        float fleeWeight = 0f;
        float pathWeight = 1f - fleeWeight;
        if (avoidPath != null && avoidPath.Length > 1)
        {
            return flee * fleeWeight + Seek(RandomTilemap.instance.GetTile(avoidPath[1]).transform.position) * pathWeight;
        }
        return flee;
    }

    private Vector2 SeekTargetPoint(Point targetPoint)
    {
        // Replans only when there is no path or the goal point changed. A missing or unwalkable
        // goal tile is swapped for a free tile found around it, relative to this character's tile,
        // and that substitute is stored as lastTargetPoint.
        if (seekPath == null || targetPoint != lastTargetPoint)
        {
            GameObject tile = RandomTilemap.instance.GetTile(targetPoint);
            if (tile == null || !tile.GetComponent<Tile>().walkable)
            {
                targetPoint = RandomTilemap.instance.FindFreeTileAround(targetPoint, gameCharacterPoint);
            }
            seekPath = RandomTilemap.instance.GetPath(gameCharacterPoint, targetPoint);
            seekPathIndex = 0;
            lastTargetPoint = targetPoint;
        }
        if (seekPath != null && seekPath.Length > 0)
        {
            // The waypoint index advances when the character stands on the current waypoint, then
            // stays on the last one, so the final tile keeps being sought.
            if (seekPath[seekPathIndex] == gameCharacterPoint)
            {
                seekPathIndex++;
                if (seekPathIndex >= seekPath.Length)
                {
                    seekPathIndex = seekPath.Length - 1;
                }
            }
            return Seek(RandomTilemap.instance.GetTile(seekPath[seekPathIndex]).transform.position);
        }
        // Without a path, the character keeps moving along its current facing.
        return new Vector2(base.transform.forward.x, base.transform.forward.z);
    }

    private Vector2 SeekTargetPosition(GameCharacter target)
    {
        // Same planning and waypoint walk as SeekTargetPoint, with the goal taken from the
        // targetPoint field set by CalculateDirectionToTarget.
        if (seekPath == null || targetPoint != lastTargetPoint)
        {
            GameObject tile = RandomTilemap.instance.GetTile(targetPoint);
            if (tile == null || !tile.GetComponent<Tile>().walkable)
            {
                targetPoint = RandomTilemap.instance.FindFreeTileAround(targetPoint, gameCharacterPoint);
            }
            seekPath = RandomTilemap.instance.GetPath(gameCharacterPoint, targetPoint);
            seekPathIndex = 0;
            lastTargetPoint = targetPoint;
        }
        if (seekPath != null && seekPath.Length > 0)
        {
            if (seekPath[seekPathIndex] == gameCharacterPoint)
            {
                seekPathIndex++;
                if (seekPathIndex >= seekPath.Length)
                {
                    seekPathIndex = seekPath.Length - 1;
                }
            }
            return Seek(RandomTilemap.instance.GetTile(seekPath[seekPathIndex]).transform.position);
        }
        return new Vector2(base.transform.forward.x, base.transform.forward.z);
    }

    private Vector2 Seek(Vector3 targetPosition3)
    {
        Vector2 targetPosition = new Vector2(targetPosition3.x, targetPosition3.z);
        Vector2 position = new Vector2(gameCharacter.cachedPosition.x, gameCharacter.cachedPosition.z);
        // Unit vector on the x-z plane; it is zero when the positions coincide, because normalized
        // returns zero for a vector too short to normalize.
        return (targetPosition - position).normalized;
    }

    /// <summary>
    /// Direction away from the position. If a 3x-frame step would leave levelBoundaries, the
    /// offending component is replaced by the signed offset to that edge.
    /// </summary>
    private Vector2 Flee(Vector3 targetPosition3)
    {
        Vector2 direction = Seek(targetPosition3) * -1f;
        Vector2 step = direction * Time.deltaTime;
        step *= 3f;
        Rect levelBoundaries = RandomTilemap.instance.levelBoundaries;
        Vector2 position = new Vector2(gameCharacter.cachedPosition.x, gameCharacter.cachedPosition.z);
        if (!levelBoundaries.Contains(position + step))
        {
            // Replaced components are not renormalized, so the result can be longer or shorter
            // than 1.
            if (position.x + step.x > levelBoundaries.xMax || position.x + direction.x < levelBoundaries.xMin)
            {
                if (position.x + direction.x > levelBoundaries.xMax)
                {
                    direction.x = levelBoundaries.xMax - position.x;
                }
                else
                {
                    direction.x = levelBoundaries.xMin - position.x;
                }
            }
            if (position.y + direction.y > levelBoundaries.yMax || position.y + direction.y < levelBoundaries.yMin)
            {
                if (position.y + direction.y > levelBoundaries.yMax)
                {
                    direction.y = levelBoundaries.yMax - position.y;
                }
                else
                {
                    direction.y = levelBoundaries.yMin - position.y;
                }
            }
        }
        return direction;
    }

    private Vector2 Pursuit(GameCharacter targetCharacter)
    {
        // Without stopBeforeTarget, heads for where the target will be; with it, eases toward the
        // target's current position through Arrive.
        if (!stopBeforeTarget)
        {
            return Seek(PredictPosition(targetCharacter));
        }
        return Arrive(target.cachedPosition);
    }

    private Vector3 PredictPosition(GameCharacter targetCharacter)
    {
        Transform transform = targetCharacter.transform;
        // Extrapolates along the target's facing: a speed of 1 and a predictionLength of 2 put the
        // point 2 units ahead of it.
        return transform.position + transform.forward * targetMovementSpeed * predictionLength;
    }

    private Vector2 Evade(GameCharacter targetCharacter)
    {
        return Flee(PredictPosition(targetCharacter));
    }

    private Vector2 OffsetPursuit(GameCharacter targetCharacter, Vector3 offset)
    {
        // offset is in the target's local space; TransformPoint turns it into a world position.
        return Arrive(targetCharacter.transform.TransformPoint(offset));
    }

    private Vector2 OffsetPursuitSeek(GameCharacter targetCharacter, Vector3 offset)
    {
        Debug.DrawLine(base.transform.position, targetCharacter.transform.TransformPoint(offset), Color.red);
        return Seek(targetCharacter.transform.TransformPoint(offset));
    }

    private Vector2 Arrive(Vector3 targetPosition3)
    {
        Vector2 targetPosition = new Vector2(targetPosition3.x, targetPosition3.z);
        Vector2 position = new Vector2(gameCharacter.cachedPosition.x, gameCharacter.cachedPosition.z);
        if (targetPosition == position)
        {
            return Vector2.zero;
        }
        Vector2 toTarget = targetPosition - position;
        float sqrDistanceTo = gameCharacter.GetSqrDistanceTo(targetPosition);
        // Speed ramps with squared distance over slowingDistance, is capped at 1, then divided by
        // the squared distance. With slowingDistance 1 and toTarget (2,0): d² = 4, speed 1, scale
        // 0.25, result (0.5,0). At (0.5,0): d² = 0.25, speed 0.25, scale 1, result (0.5,0).
        float rampedSpeed = sqrDistanceTo / slowingDistance;
        // NaN arises only from 0/0, when both the squared distance and slowingDistance are zero.
        // With slowingDistance 0 and a nonzero distance the ramp is infinite and clamps to 1.
        if (float.IsNaN(rampedSpeed))
        {
            ZenderixDebug.LogError("rampedSpeed = NaN", null);
        }
        float clampedSpeed = Mathf.Min(1f, rampedSpeed);
        if (sqrDistanceTo == 0f)
        {
            ZenderixDebug.LogError("distance = 0", null);
        }
        float scale = clampedSpeed / sqrDistanceTo;
        return scale * toTarget;
    }

    private void OnStatsLoaded()
    {
        chargeProbability = gameCharacter.GetStatAsFloat("Charge Probability", 0f);
    }

    private Vector2 ObstacleAvoidance()
    {
        return Vector2.zero;
    }

    private float CalculateBoundingRadius(GameObject go)
    {
        // Half the collider's x extent, otherwise the CharacterController radius, otherwise 0.
        if (go.collider != null)
        {
            return go.collider.bounds.extents.x;
        }
        if (go.GetComponent<CharacterController>() != null)
        {
            return go.GetComponent<CharacterController>().radius;
        }
        return 0f;
    }

    private GameObject FindClosestObstacle(float boxWidth, float boxLength, out Vector3 localPosition)
    {
        System.Collections.Generic.List<GameObject> list = new System.Collections.Generic.List<GameObject>();
        list.AddRange(RandomTilemap.instance.GetObstacles());
        list.AddRange(GameData.instance.GetEnemiesAsGameObjects());
        float closestIntersection = float.MaxValue;
        GameObject result = null;
        localPosition = Vector3.zero;
        foreach (GameObject current in list)
        {
            if (!(current == base.gameObject))
            {
                // Candidates are moved into this transform's local space, with local x as the
                // ahead axis and z as the lateral one. Only those within boxLength ahead and
                // laterally within their radius plus half of boxWidth count.
                localPosition = base.transform.InverseTransformPoint(current.transform.position);
                if (localPosition.x >= 0f && localPosition.x < boxLength)
                {
                    float expandedRadius = CalculateBoundingRadius(current) + (boxWidth / 2f);
                    if (Mathf.Abs(localPosition.z) < expandedRadius)
                    {
                        float x = localPosition.x;
                        float z = localPosition.z;
                        float sqrtPart = Mathf.Sqrt(expandedRadius * expandedRadius - z * z);
                        float sqrDistance = x * x + z * z;
                        // Candidates are ranked by sqrDistance minus the root term, falling back
                        // to the plus branch when that is not positive; the smallest value wins.
                        float intersection = sqrDistance - sqrtPart;
                        if (intersection <= 0f)
                        {
                            intersection = sqrDistance + sqrtPart;
                        }
                        if (intersection < closestIntersection)
                        {
                            closestIntersection = intersection;
                            result = current;
                        }
                    }
                }
            }
        }
        return result;
    }

    protected override void OnStart()
    {
        base.OnStart();
        if (target == null)
        {
            target = targeting.GetTarget<GameCharacter>();
        }
        // Starts idle when the target is out of aggro range, with a random, nonzero idle length so
        // that idling does not end on the first frame.
        idle = !IsTargetInAggroRange();
        if (idle)
        {
            nextIdleLength = Random.Range(minIdleTime, maxIdleTime);
        }
        lastVector = new Vector2(base.transform.forward.x, base.transform.forward.z);
    }

    private bool IsTargetInAggroRange()
    {
        if (target == null)
        {
            return false;
        }
        if (EpicDebugger.instance.turbo)
        {
            return true;
        }
        // Without an "Aggro Range" stat the range is float.MaxValue, so any target counts as in
        // range; turbo mode also always counts as in range.
        float aggroRange = gameCharacter.GetStatAsFloat("Aggro Range", float.MaxValue);
        if (Vector3.Distance(target.cachedPosition, gameCharacter.cachedPosition) > aggroRange)
        {
            return false;
        }
        return true;
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        slowingDistance = gameCharacter.GetStatAsFloat("Threshold", 0f);
        nextActionLength = Random.Range(minActionTime, maxActionTime);
        currentSteeringMode = startingSteeringMode;
        // The target's speed is sampled only here, so later speed changes don't affect
        // PredictPosition.
        if (GetTarget() != null)
        {
            targetMovementSpeed = GetTarget().GetStatAsFloat("Movement Speed", 1f);
        }
        else
        {
            targetMovementSpeed = 1f;
        }
    }

    public override bool GetAttack()
    {
        if (target == null)
        {
            return false;
        }
        if (target.isDead || disableAttacking)
        {
            return false;
        }
        // Attacks only a living target within attacking.startAttackRange, and never while
        // disableAttacking is set.
        if (attacking.IsWithinRange(target, attacking.startAttackRange))
        {
            return true;
        }
        return false;
    }

    public void SetSteeringMode(string mode)
    {
        target = targeting.GetTarget<GameCharacter>();
        // The target is re-acquired first. mode must name a SteeringMode member, since Enum.Parse
        // throws for any other string.
        currentSteeringMode = (SteeringMode)System.Enum.Parse(typeof(SteeringMode), mode);
    }

    public override void WasHit(GameCharacter attacker)
    {
        base.WasHit(attacker);
        if (idleAfterHit)
        {
            // Restarts idling with the previous nextIdleLength; if that length is 0, the idle ends
            // on the next frame.
            idle = true;
            idleElapsed = 0f;
        }
    }

    public void StopIdle()
    {
    }

    public void Idle(float idletime = -1f)
    {
        // A negative idletime picks a random length. A value of 0 makes the idle last a single
        // frame, because a zero length ends idling regardless of aggro range.
        if (idletime < 0f)
        {
            nextIdleLength = Random.Range(minIdleTime, maxIdleTime);
        }
        else
        {
            nextIdleLength = idletime;
        }
        idle = true;
        idleElapsed = 0f;
    }
}
