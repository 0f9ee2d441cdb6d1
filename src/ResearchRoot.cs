/*
 * Research tree root node that adds nothing to its base.
 */
using I2.Loc;
using UnityEngine;

public class ResearchRoot : BaseResearchNode {
}
