/*
 * An empty Unity component with no fields or behaviour.
 */
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Engine;
using Evrivik.RCTM.Engine.Spawner;
using Evrivik.RCTM.GameSystem;
using UnityEngine;

public class SpawnerSettingsDebugUI : MonoBehaviour
{
}
