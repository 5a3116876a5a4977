/// <summary>
/// Kinds of part, unlockable things and enemy AI behaviours, picked by ordinal.
/// </summary>
public enum Wep { weapon, jaw, special }

public enum UnlockPart { stat, weapon, jaw, body, special }

public enum AIBehaviour { predator, semiPredator, collector, common }
