/*
 * Two room creation modes: fromUI (0) and random (1).
 */
using UnityEngine;

public enum RoomCreateMode{
    fromUI,
    random
}
