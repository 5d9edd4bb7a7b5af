using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI
{
	/// <summary>
	/// A peep's mind: needs, profile, life time and the action it is doing. While it has no action
	/// its behaviour tree picks the next one; it is finalized once it has left the park.
	/// </summary>
	public class Actor : IActionContext, IDisposable
	{
		/// <summary>
		/// The overall satisfaction tiers of the simulation parameters, lowest first.
		/// </summary>
		public enum PeepSatisfactionState
		{
			VeryUnhappy,
			Unhappy,
			Neutral,
			Happy,
			VeryHappy
		}

		public List<string> visitedEntitiesId = new List<string>();

		public event ActionEvent actionEvent;
		private event AnimationCall animationCall;
		private event ExpressIdea expressIdea;

		protected string name;
		protected float timeInRide;
		private float timeUsingRide;
		private bool initialized;
		private PeepBehavior behavior;
		private Core.AI.Action currentAction;

		public Actor(Vector3 initialPosition, string name, float timeInRide)
		{
			ActorPosition = initialPosition;
			this.name = name;
			this.timeInRide = timeInRide;
			PeepNeeds = new Needs();
			Profile = new PeepProfile();
			TimeAliveLeft = SimulationParameters.GetPeepMaxStayingTimeInSeconds();
		}

		public Vector3 ActorPosition { get; set; }
		public Needs PeepNeeds { get; private set; }
		public PeepProfile Profile { get; private set; }
		public Awareness Awareness { get; private set; }
		public AIController Controller { get; private set; }
		public ParkEntity DestinationEntity { get; set; }
		public float TimeAliveLeft { get; set; }
		public bool UsingRide { get; set; }
		public bool ForceLeavePark { get; set; }
		public bool Exit { get; set; }
		public bool Finalized { get; private set; }
		public bool MidLifeMoodThoughtHandled { get; set; }

		/// <summary>
		/// Setting an action starts it; when it ends the actor is free again.
		/// </summary>
		public Core.AI.Action CurrentAction
		{
			get { return currentAction; }
			set
			{
				if (currentAction != null)
				{
					currentAction.Dispose();
				}
				currentAction = value;
				if (value != null)
				{
					Core.AI.Action action = value;
					Core.AI.ActionEvent onFinished = null;
					onFinished = delegate (bool result)
					{
						action.OnActionFinished -= onFinished;
						if (currentAction == action)
						{
							currentAction = null;
							action.Dispose();
						}
					};
					action.OnActionFinished += onFinished;
					action.Start();
				}
			}
		}

		/// <summary>
		/// Builds what depends on the concrete actor (a staff actor's type is known only now).
		/// </summary>
		public void SetupActor()
		{
			Awareness = new Awareness(this);
			Controller = new AIController(this);
			behavior = new PeepBehavior(Awareness, this);
		}

		public void SetProfile(PeepAgeProfileTypeEnum profileType, float priceRatioTolerance, FoodTypeEnum foodPreference)
		{
			Profile = new PeepProfile(profileType, foodPreference, priceRatioTolerance);
		}

		public void Initialize()
		{
			initialized = true;
			Finalized = false;
		}

		/// <summary>
		/// For peeps placed in the park already part way through their visit: shortens the time
		/// left and lowers the needs by random amounts up to the simulation's factors.
		/// </summary>
		public void RandomizeLifeParameters()
		{
			PeepRandomizationParameters parameters = SimulationParameters.GetPeepRandomizationParameters();
			if (parameters == null)
			{
				return;
			}
			TimeAliveLeft *= 1f - UnityEngine.Random.Range(0f, parameters.timeAliveLeftFactor);
			PeepNeeds.AddValuesToNeeds(-UnityEngine.Random.Range(0f, parameters.funChangingFactor),
				-UnityEngine.Random.Range(0f, parameters.hygieneChangingFactor),
				-UnityEngine.Random.Range(0f, parameters.satietyChangingFactor));
		}

		public void FixedUpdate()
		{
			if (!initialized || Finalized)
			{
				return;
			}

			TimeAliveLeft -= Time.deltaTime;

			if (UsingRide)
			{
				timeUsingRide += Time.deltaTime;
				if (timeUsingRide >= timeInRide)
				{
					timeUsingRide = 0f;
					if (actionEvent != null)
					{
						actionEvent(EventArgs.Empty);
					}
				}
			}
			else
			{
				timeUsingRide = 0f;
			}

			if (currentAction == null)
			{
				if (Exit)
				{
					Finalized = true;
				}
				else if (behavior != null)
				{
					behavior.Execute();
				}
			}
		}

		public float GetSatisfaction()
		{
			float fun, food, hygiene, satisfaction;
			Needs.CalculateNeedsSatisfaction(PeepNeeds.Fun, PeepNeeds.Satiety, PeepNeeds.Hygiene, out fun, out food, out hygiene, out satisfaction);
			return satisfaction;
		}

		public PeepSatisfactionState GetStatisfactionState()
		{
			int tier = SimulationParameters.GetPeepOverallSatisfactionIndex(GetSatisfaction() / 100f);
			return (PeepSatisfactionState)Mathf.Clamp(tier, (int)PeepSatisfactionState.VeryUnhappy, (int)PeepSatisfactionState.VeryHappy);
		}

		public void Animate(EventArgs args)
		{
			if (animationCall != null)
			{
				animationCall(args);
			}
		}

		/// <summary>
		/// The peep's object reports the end of an animation: the actor stands where it ended.
		/// </summary>
		public void AnimationEventHandler(EventArgs args)
		{
			AnimationEndedEventArgs ended = args as AnimationEndedEventArgs;
			if (ended != null)
			{
				ActorPosition = ended.finalPosition;
			}
			if (Controller != null)
			{
				Controller.AnimationEnded();
			}
		}

		public void ExpressIdea(EventArgs idea)
		{
			if (expressIdea != null)
			{
				expressIdea(idea);
			}
		}

		public void AddAnimationCallHandler(AnimationCall handler)
		{
			animationCall += handler;
		}

		public void RemoveAnimationCallHandler(AnimationCall handler)
		{
			animationCall -= handler;
		}

		public void AddExpressIdeaHandler(ExpressIdea handler)
		{
			expressIdea += handler;
		}

		public void RemoveExpressIdeaHandler(ExpressIdea handler)
		{
			expressIdea -= handler;
		}

		public void Dispose()
		{
			if (currentAction != null)
			{
				currentAction.Dispose();
				currentAction = null;
			}
			if (Controller != null)
			{
				Controller.Dispose();
			}
			if (Awareness != null)
			{
				Awareness.Dispose();
			}
			behavior = null;
			actionEvent = null;
			animationCall = null;
			expressIdea = null;
		}
	}
}
