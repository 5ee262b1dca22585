/*
 * A carryable entity that adds no behaviour of its own.
 */
using UnityEngine;

public class EpicGlobe : CarryableEntity
{

}
