/*
 * Shared enums for notification kinds, machine run states and when a machine's tick advances.
 */
using UnityEngine;

public enum notifyType { setVariable, commandGosub, commandStart, commandStartAt, resume, reveal }

public enum machineState { uninitialised, ready, suspended, running, halted}

public enum tickUpdateMoment { CPUTime, unityUpdate, manual }
