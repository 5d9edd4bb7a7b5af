/*
 * Holds inspector-assigned references to the parts of one card's visual hierarchy and has no
 * behaviour of its own. The public fields group into the card front, back and back-side counters,
 * edge particle and glow effects, the badge, the converted-coins display and the reveal mask and
 * trail.
 */
using UnityEngine;
using Evrivik.RCTM.Cardulum;
using UnityEngine.UI;

public class CardParent : MonoBehaviour
{
    public OpeningCardUI openingCardUI;
    public Transform			Card;
	public Transform			CardBackSide;
	public Transform			CardBackCounter;

	public Transform			EdgeParticlesParent;
	/// <summary>
	/// There are three fly-out systems, one plain and one each for rare and legendary cards.
	/// </summary>
	public ParticleSystem		EdgeParticlesFlyOut;
	public ParticleSystem		EdgeParticlesFlyOutRare;
	public ParticleSystem		EdgeParticlesFlyOutLegendary;
	public ParticleSystem		EdgeParticlesParentEdgeParticles;
	public ParticleSystem		GodRays;
	public MeshRenderer			CardHighlight;
	public GameObject			CardConfettiCanvas;

	public Image				CardBadgeBadgeIcon;
	public Text					CardBadgeBadgeText;

	/// <summary>
	/// Each counter Text on the card back is paired with its own label Text.
	/// </summary>
	public Text					CardBackCounterCardCounterPackCounter;
	public Text					CardBackCounterCardCounterPackCounterLabel;
	public GameObject			CardBackCounterCardCounterCardCounterParent;
	public Text					CardBackCounterCardCounterCardCounter;
	public Text					CardBackCounterCardCounterCardCounterLabel;
	public GameObject			CardBackCounterCardCounter;
	public Image				CardBackCounterCardCounterBackImage;

	public GameObject			ConvertedCoinsParent;
	public Text					ConvertedCoins;

	public Image				CardMask;
	public Transform			Trail;
	public Transform			CardGlowReveal;
}
