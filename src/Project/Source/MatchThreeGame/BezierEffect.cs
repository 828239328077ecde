/*
 * Flies a gem or coin sprite along a cubic Bezier curve between a board cell and a HUD goal, a
 * widget or the one-up spot, then reports back through a callback. The static Create methods take
 * an instance from the factory and set its action. StartEffect waits for Element.Delay, and
 * ProcessDelayed then looks up the views that action needs. ProcessPathing builds the four control
 * points, end scale, duration and easing, and a TransformEasingToggle drives the motion. When the
 * easing ends, OnCompleted runs the callback and then unblocks and finishes the effect.
 * OnReturnToFactory clears per-use state for reuse.
 */
using System;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
	public class BezierEffect : BaseEffect
	{
		public enum EffectAction { CollectToHud, CollectToWidget, ConsumeToHud, CoinToHud, OneUpToHud, FinaleBomb, WidgetSpawnGem, WidgetCreateIcon }

		public delegate void CompletionCallback( BezierEffect effect );

		/// <summary>
		/// Control points of the cubic Bezier, with P0 the start and P3 the end; ProcessPathing
		/// rebuilds all four on each run.
		/// </summary>
		protected Vector3 P0  = Vector3.zero, P1  = Vector3.zero;
		protected Vector3 P2  = Vector3.zero, P3  = Vector3.zero;

		protected EffectAction _action = EffectAction.CollectToHud;
		protected CompletionCallback _callback;

		protected float _destScale = 1.0f;
		protected float _duration = 1.0f;
		protected float _baseZ = 2.0f;
		protected float _scalePerDeltaZ = 0.1f;
		protected EasingUtil.Type _easeType;

		protected GemView _gem;
		/// <summary>
		/// Shared with the easing toggle. It stays false while the path is set up, and setting it
		/// to true at the end of ProcessDelayed starts the motion.
		/// </summary>
		protected BoolToggle _startToggle = new BoolToggle( false );

		private HudGoalView _hudGoal;
		private WidgetView _widgetView;
		private HudView _hud;
		/// <summary>
		/// Picks one of two mirrored arcs in ProcessPathing so the two coins of a pair spread
		/// apart; CreateCoinToHud is the only method that sets it.
		/// </summary>
		private int _coinIndex0or1 = 0;
		private UnityEngine.GameObject _icon;

		protected TransformEasingToggle _easement;

		protected ActionToggle	_actionToggle;

		public GemView Gem { get { return _gem; } }

		/// <summary>
		/// Each Create method takes an effect from the factory, keyed to a visual ActionElement at
		/// the given cell, and records the action and callback; nothing moves until StartEffect.
		/// </summary>
		public static BezierEffect CreateCollectToHud( EffectsView view, int row, int col, CompletionCallback callback )
		{
			var element = ActionElement.CreateVisualBezier( view.State.Board, row, col );
			var effect = view.Parent.Factory.RequestEffect( typeof(BezierEffect), view, element ) as BezierEffect;

			effect._action = EffectAction.CollectToHud;
			effect._callback = callback;
			return effect;
		}

		public static BezierEffect CreateConsumeToHud( EffectsView view, int row, int col, CompletionCallback callback )
		{
			var element = ActionElement.CreateVisualBezier( view.State.Board, row, col );
			var effect = view.Parent.Factory.RequestEffect( typeof(BezierEffect), view, element ) as BezierEffect;

			effect._action = EffectAction.ConsumeToHud;
			effect._callback = callback;
			return effect;
		}

		public static BezierEffect CreateCollectToWidget( EffectsView view, int row, int col, CompletionCallback callback )
		{
			var element = ActionElement.CreateVisualBezier( view.State.Board, row, col );
			var effect = view.Parent.Factory.RequestEffect( typeof(BezierEffect), view, element ) as BezierEffect;

			effect._action = EffectAction.CollectToWidget;
			effect._callback = callback;
			return effect;
		}

		public static BezierEffect CreateCoinToHud( EffectsView view, int row, int col, int coinIndex0or1, CompletionCallback callback )
		{
			var element = ActionElement.CreateVisualBezier( view.State.Board, row, col );
			var effect = view.Parent.Factory.RequestEffect( typeof(BezierEffect), view, element ) as BezierEffect;

			effect._action = EffectAction.CoinToHud;
			effect._coinIndex0or1 = coinIndex0or1;
			effect._callback = callback;
			return effect;
		}

		public static BezierEffect CreateOneUpToHud( EffectsView view, int row, int col, CompletionCallback callback )
		{
			var element = ActionElement.CreateVisualBezier( view.State.Board, row, col );
			var effect = view.Parent.Factory.RequestEffect( typeof(BezierEffect), view, element ) as BezierEffect;

			effect._action = EffectAction.OneUpToHud;
			effect._callback = callback;
			return effect;
		}

		/// <summary>
		/// Unlike the cell-collect variants, this builds the travelling gem now from the element,
		/// so the gem exists before StartEffect and callers can read it back through Gem.
		/// </summary>
		public static BezierEffect CreateFinaleBomb( EffectsView view, GemElement element, CompletionCallback callback )
		{
			var action = ActionElement.CreateVisualBezier( view.State.Board, element.Row, element.Col );
			var effect = view.Parent.Factory.RequestEffect( typeof(BezierEffect), view, action ) as BezierEffect;

			effect._action = EffectAction.FinaleBomb;
			effect._gem = effect.CreateGem( element );
			effect._callback = callback;
			return effect;
		}

		public static BezierEffect CreateWidgetSpawnGem( EffectsView view, GemElement element, WidgetElement widget, CompletionCallback callback )
		{
			var action = ActionElement.CreateVisualBezier( view.State.Board, element.Row, element.Col );
			// The widget is attached to the action before the effect is requested, because
			// ProcessDelayed later looks up the widget view by this widget's Ruid.
			action.Widget = widget;
			var effect = view.Parent.Factory.RequestEffect( typeof(BezierEffect), view, action ) as BezierEffect;

			effect._action = EffectAction.WidgetSpawnGem;
			effect._gem = effect.CreateGem( element );
			effect._callback = callback;
			return effect;
		}

		/// <summary>
		/// Drops every view reference and turns the start toggle off so a reused instance starts
		/// fresh; the scale is reset because CreateGem sets it to the board scale.
		/// </summary>
		protected override void OnReturnToFactory()
		{
			_gem = null;
			_hudGoal = null;
			_widgetView = null;
			_hud = null;
			_icon = null;
			_easement = null;
			_actionToggle = null;
			_startToggle.SetValue( false );

			this.transform.localScale = Vector3.one;
		}

		public override void StartEffect( ElementalAction action, float delay )
		{
			// Waits on Element.Delay; the delay argument is not read.
			if ( Element.Delay > 0.0f )
			{
				Updater.ExecuteDelayed( ProcessDelayed, Element.Delay );
			}
			else
			{
				ProcessDelayed();
			}
		}

		private void ProcessDelayed()
		{
			// Fills in the gem and destination views that ProcessPathing reads next, so this
			// switch must run before the path is built.
			switch ( _action )
			{
				case EffectAction.CollectToHud:
				case EffectAction.ConsumeToHud:
					_gem = ExtractElementGem( Element.Row, Element.Col );
					_gem.TriggerCollect();
					// The HUD goal is chosen by the gem's color, used as an index into
					// GoalByColor.
					_hudGoal = Parent.Parent.Hud.GoalByColor[ (int) _gem.Data.Color ];
					break;

				case EffectAction.CollectToWidget:
					_gem = ExtractElementGem( Element.Row, Element.Col );
					_widgetView = Board.FindWidgetByColor( (int)_gem.Gem.Color );
					break;

				case EffectAction.CoinToHud:
					// A coin has no board gem, so the effect itself is shown, placed under the
					// effects view, and given a coin icon under its transform; OnCompleted
					// destroys that icon.
					gameObject.SetActive( true );
					transform.SetParent( Parent.transform );
					_hud = Parent.Parent.Hud;
					_icon = Parent.Parent.Factory.CreateFinaleCoin( this.transform );
					break;

				case EffectAction.OneUpToHud:
					_gem = ExtractElementGem( Element.Row, Element.Col );
					_gem.TriggerCollect();
					_hud = Parent.Parent.Hud;
					break;

				// CreateFinaleBomb already made the gem, so this case only emits it and takes the
				// HUD, whose one-up position is the start of the path.
				case EffectAction.FinaleBomb:
					_hud = Parent.Parent.Hud;
					_gem.TriggerEmit();
					break;

				case EffectAction.WidgetSpawnGem:
					_widgetView = Board.WidgetsByRuid[ Element.Widget.Ruid ];
					_gem.TriggerEmit();
					break;

				case EffectAction.WidgetCreateIcon:
					gameObject.SetActive( true );
					transform.SetParent( Parent.transform );
					_widgetView = Board.FindWidgetByColor( (int)_gem.Gem.Color );
					break;
			}

			ProcessPathing();

			// The transform starts at P0; the easing then moves it along the curve, scales it
			// toward _destScale and also adjusts its scale from z.
			this.transform.position = P0;
			_easement = new TransformEasingToggle( this.transform, _duration, _easeType, _startToggle );
			_easement.EaseBezier( P0, P1, P2, P3 );
			_easement.EaseScale( new Vector3( _destScale, _destScale, _destScale ) );
			_easement.EaseScaleBasedOnZ( 1.0f );

			// ActionToggle is given OnCompleted and this easing, so the end of the easing leads
			// into OnCompleted.
			_actionToggle = new ActionToggle( OnCompleted, _easement );

			// Set last, after the easing and the completion hookup exist, because the easing waits
			// on this toggle.
			_startToggle.SetValue( true );
		}

		/// <summary>
		/// Both endpoints are taken at z = -2 first, so v and dist below are measured in the x-y
		/// plane only.
		/// </summary>
		private void ProcessPathing()
		{
			switch ( _action )
			{
				case EffectAction.CollectToHud:
				{
					var p = GemLayer.AnchorsWorldCoords[ Element.Row, Element.Col ];
					P0 = new Vector3( p.x, p.y, -2.0f );
					p = _hudGoal.CollectionWorldPosition;
					P3 = new Vector3( p.x, p.y, -2.0f );
					break;
				}
				case EffectAction.ConsumeToHud:
				{
					Vector3 p = _gem.transform.position;
					P0 = new Vector3( p.x, p.y, -2.0f );
					p = _hudGoal.CollectionWorldPosition;
					P3 = new Vector3( p.x, p.y, -2.0f );
					break;
				}
				case EffectAction.CollectToWidget:
				{
					var p = GemLayer.AnchorsWorldCoords[ Element.Row, Element.Col ];
					P0 = new Vector3( p.x, p.y, -2.0f );
					p = _widgetView.CollectionWorldPosition;
					P3 = new Vector3( p.x, p.y, -2.0f );
					break;
				}
				case EffectAction.CoinToHud:
				{
					var p = GemLayer.AnchorsWorldCoords[ Element.Row, Element.Col ];
					P0 = new Vector3( p.x, p.y, -2.0f );
					p = _hud.HudGoal1a.CollectionWorldPosition;
					P3 = new Vector3( p.x, p.y, -2.0f );
					break;
				}
				case EffectAction.OneUpToHud:
				{
					var p = GemLayer.AnchorsWorldCoords[ Element.Row, Element.Col ];
					P0 = new Vector3( p.x, p.y, -2.0f );
					p = _hud.OneUpCollectionWorldPosition;
					P3 = new Vector3( p.x, p.y, -2.0f );
					break;
				}
				case EffectAction.FinaleBomb:
				{
					var p = _hud.OneUpCollectionWorldPosition;
					P0 = new Vector3( p.x, p.y, -2.0f );
					p = GemLayer.AnchorsWorldCoords[ Element.Row, Element.Col ];
					P3 = new Vector3( p.x, p.y, -2.0f );
					break;
				}
				case EffectAction.WidgetSpawnGem:
				{
					var p = _widgetView.SpawnWorldPosition;
					P0 = new Vector3( p.x, p.y, -2.0f );
					p = GemLayer.AnchorsWorldCoords[ Element.Row, Element.Col ];
					P3 = new Vector3( p.x, p.y, -2.0f );
					break;
				}
			}

			// Example for the midpoint cases: P0 = (0,0,-2) and P3 = (3,4,-2) give v = (3,4,0) and
			// dist = 5. Both endpoints drop to z = -7, P1 becomes (1.35,1.8,-7) and P2 becomes
			// (1.65,2.2,-7), and then both move arcZ further down in z. The curve therefore bows
			// out along z, and longer trips bow more.
			var v = P3 - P0;
			var dist = Vector3.Magnitude( v );
			switch ( _action )
			{
				case EffectAction.CollectToHud:
				{
					P0.z -= dist;
					P3.z -= dist;
					P1 = P0 + 0.45f * v;
					P2 = P0 + 0.55f * v;
					var arcZ = CalcCollectionArcZ( dist );
					P1.z -= arcZ;
					P2.z -= arcZ;
					// The end size is the goal's gem scale divided by the board scale.
					_destScale = _hudGoal.GemScale / Board.Layout.BoardScale;
					// Duration is distance over speed, so travel speed stays the same for any
					// trip: dist 5 at a velocity of 10 takes 0.5, and a zero-length trip gets zero
					// duration.
					_duration = dist / Match3Data.Global.CollectionVelocity;
					_easeType = Match3Data.Global.CollectEasing;
					break;
				}
				case EffectAction.ConsumeToHud:
				{
					P0.z -= dist;
					P3.z -= dist;
					// Consume arcs use fixed offsets from the start instead of fractions of v, so
					// the swing has the same shape whatever the distance to the goal.
					P1 = P0 + new Vector3( 0.0f, -6.0f, 0.0f );
					P2 = P0 + new Vector3( 8.0f, 0.0f, 0.0f );
					var arcZ = CalcCollectionArcZ( dist );
					P1.z -= arcZ;
					P2.z -= arcZ;
					_destScale = _hudGoal.GemScale / Board.Layout.BoardScale;
					_duration = dist / Match3Data.Global.ConsumeVelocity;
					_easeType = Match3Data.Global.CollectEasing;
					break;
				}
				case EffectAction.CollectToWidget:
				{
					P0.z -= dist;
					P3.z -= dist;
					P1 = P0 + 0.45f * v;
					P2 = P0 + 0.55f * v;
					var arcZ = CalcCollectionArcZ( dist );
					P1.z -= arcZ;
					P2.z -= arcZ;
					_destScale = 1.0f;
					_duration = dist / Match3Data.Global.WidgetCollectVelocity;
					_easeType = Match3Data.Global.CollectEasing;
					break;
				}
				case EffectAction.CoinToHud:
				{
					P0.z -= dist;
					P3.z -= dist;
					// The two coins share P1, but P2 lies 2 units above or below the start, so
					// their curves split to either side.
					if ( _coinIndex0or1 == 0 )
					{
						P1 = P0 + new Vector3( 1.0f, 1.0f, 0.0f );
						P2 = P0 + new Vector3( 0.0f, 2.0f, 0.0f );
					}
					else
					{
						P1 = P0 + new Vector3( 1.0f, 1.0f, 0.0f );
						P2 = P0 + new Vector3( 0.0f, -2.0f, 0.0f );
					}
					var arcZ = CalcCollectionArcZ( dist );
					P1.z -= arcZ;
					P2.z -= arcZ;
					_destScale = _hud.CoinGemScale / Board.Layout.BoardScale;
					_duration = dist / Match3Data.Global.CoinVelocity;
					_easeType = Match3Data.Global.CollectEasing;
					break;
				}
				case EffectAction.OneUpToHud:
				{
					P0.z -= dist;
					P3.z -= dist;
					if ( _coinIndex0or1 == 0 )
					{
						P1 = P0 + new Vector3( 1.0f, 1.0f, 0.0f );
						P2 = P0 + new Vector3( 0.0f, 2.0f, 0.0f );
					}
					else
					{
						P1 = P0 + new Vector3( 1.0f, 1.0f, 0.0f );
						P2 = P0 + new Vector3( 0.0f, -2.0f, 0.0f );
					}
					var arcZ = CalcCollectionArcZ( dist );
					P1.z -= arcZ;
					P2.z -= arcZ;
					_destScale = 1.0f;
					_duration = dist / Match3Data.Global.ExtraMovesVelocity;
					_easeType = Match3Data.Global.CollectEasing;
					break;
				}
				case EffectAction.FinaleBomb:
				{
					P0.z -= dist;
					P3.z -= dist;
					P1 = P0 + 0.45f * v;
					P2 = P0 + 0.55f * v;
					var arcZ = CalcCollectionArcZ( dist );
					P1.z -= arcZ;
					P2.z -= arcZ;
					// The end size is the same board scale that CreateGem applied at the start.
					_destScale = Board.Layout.BoardScale;
					_duration = dist / Match3Data.Global.FinaleBombVelocity;
					_easeType = Match3Data.Global.CollectEasing;
					break;
				}
				case EffectAction.WidgetSpawnGem:
				{
					P0.z -= dist;
					P3.z -= dist;
					P1 = P0 + 0.45f * v;
					P2 = P0 + 0.55f * v;
					var arcZ = CalcCollectionArcZ( dist );
					P1.z -= arcZ;
					P2.z -= arcZ;
					_destScale = Board.Layout.BoardScale;
					_duration = dist / Match3Data.Global.WidgetSpawnVelocity;
					_easeType = Match3Data.Global.CollectEasing;
					break;
				}
			}
		}

		/// <summary>
		/// Arc depth grows with distance but is clamped to the configured range. For example, with
		/// 0.5 per unit and bounds of 1 and 3, dist 10 gives 5 and is clamped to 3, while dist 1
		/// gives 0.5 and is raised to 1.
		/// </summary>
		private float CalcCollectionArcZ( float dist )
		{
			var arcZ = dist * Match3Data.Global.PerUnitCollectArcZ;
			arcZ = Math.Max( arcZ, Match3Data.Global.MinCollectArcZ );
			arcZ = Math.Min( arcZ, Match3Data.Global.MaxCollectArcZ );
			return arcZ;
		}
		
		/// <summary>
		/// The callback runs before UnblockEffect and FinishEffect, while Gem is still set;
		/// FinaleTransformEffect reads Gem inside its callback.
		/// </summary>
		protected void OnCompleted( Action ignored )
		{
			switch ( this._action )
			{
				case EffectAction.CoinToHud:
					UnityEngine.GameObject.DestroyObject( _icon );
					break;
			}

			_callback.Invoke( this );

			Parent.UnblockEffect( this );
			Parent.FinishEffect( this );
		}

		/// <summary>
		/// Shows the effect under the effects view and takes a gem view from the factory. It
		/// centres the gem at local zero under this transform and sets this transform to the board
		/// scale vector.
		/// </summary>
		protected GemView CreateGem( GemElement element )
		{
			gameObject.SetActive( true );
			transform.SetParent( Parent.transform );

			GemView gem = null;
			gem = Parent.Parent.Factory.RequestGemView( Board, element );
			gem.transform.SetParent( this.transform );
			this.transform.localScale = Parent.Parent.Layout.BoardScaleVector;
			gem.transform.localPosition = Vector3.zero;
			gem.gameObject.SetActive( true );
			return gem;
		}

	}
}
