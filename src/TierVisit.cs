/*
 * Holds a turn number paired with a tier number, as public fields.
 */
namespace TavernLens;

public class TierVisit { public int Turn; public int Tier; }
