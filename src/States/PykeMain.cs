/*
 * Main state for the character; it keeps the default ground and air behaviour unchanged.
 */
using EntityStates;
using Pyke.States.Skills;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Pyke.States
{
    public class PykeMain : GenericCharacterMain
    {
    }
}
