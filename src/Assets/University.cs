/*
 * A building type with no members of its own, so it behaves exactly as Building.
 */
using UnityEngine;

public class University : Building {
}
