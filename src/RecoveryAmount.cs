/*
 * Three recovery levels, Low through High, valued 0 to 2 by declaration order.
 */
using UnityEngine;

public enum RecoveryAmount {
    Low,
    Medium,
    High,
}
