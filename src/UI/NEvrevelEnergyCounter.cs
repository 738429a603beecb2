using MegaCrit.Sts2.Core.Nodes.Combat;
using Godot;
using EVREVEL.Scripts.UI;

namespace EVREVEL.Scripts.UI;

[ScriptPath("res://Scripts/NEvrevelEnergyCounter.cs")]
public partial class NEvrevelEnergyCounter : NEnergyCounter;
