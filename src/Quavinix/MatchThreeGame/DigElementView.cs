/*
 * Shows a dig element's remaining hit points by firing one of three Animator triggers and, when a
 * global display flag is set, draws small quads around the element that mirror the state of the
 * cell it occupies. InternalFactoryCreation caches the Animator, subscribes OnDig to the element's
 * DigEvent and fires the trigger for the starting HP. CustomDispose reverses the subscription and
 * drops the quad references. Update runs every frame and toggles the quads from State.Cells at the
 * element's row and column, but only once quads exist. ShowLocks wins over ShowConnectivity both
 * at creation and in Update.
 */
using static Quavinix.MatchThreeGame.Match3;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
	[RequireComponent( typeof( Animator ) )]
	public class DigElementView : BaseElementView
	{
		public Animator Animator { get; private set; }

		/// <summary>
		/// Null when Element is not a DigElement, because of the as cast.
		/// </summary>
		public DigElement Dig
		{
			get
			{
				return Element as DigElement;
			}
		}

		/// <summary>
		/// Hashed once per type; the strings must match trigger parameter names in the attached
		/// Animator controller.
		/// </summary>
		static int TRIGGER_HP2 = Animator.StringToHash( "HP2" );
		static int TRIGGER_HP1 = Animator.StringToHash( "HP1" );
		static int TRIGGER_HP0 = Animator.StringToHash( "HP0" );

		/// <summary>
		/// Created on demand by ShowLocks or ShowConnectivity; until then they stay null, which
		/// Update uses as its guard.
		/// </summary>
		protected GameObject _Xul;
		protected GameObject _Xu;
		protected GameObject _Xur;
		protected GameObject _Xb;
		protected GameObject _Xbl;

		protected override void CustomDispose()
		{
			Animator = null;
			
			// Dig must still resolve here, or the removal throws; removing the handler stops later
			// digs from calling into this view.
			Dig.DigEvent -= this.OnDig;

			_Xul = null;
			_Xu = null;
			_Xur = null;
			_Xb = null;
			_Xbl = null;
		}

		protected override void InternalFactoryCreation()
		{
			Animator = GetComponent<Animator>();

			// Animator is assigned above because SetHP calls it immediately; subscribing first
			// means every later HP change is also shown.
			Dig.DigEvent += this.OnDig;
			SetHP();

			if ( Match3Data.Global.ShowLocks )
			{
				ShowLocks();
			}else if (Match3Data.Global.ShowConnectivity)
            {
				ShowConnectivity();
            }
		}

		public void OnDig( DigElement dig )
		{
			SetHP();
		}

		protected void SetHP()
		{
			// Only 0, 1 and 2 have triggers; any other value, such as 3, leaves the Animator
			// untouched.
			switch ( Dig.CurrentHP )
			{
				case 0:
					Animator.SetTrigger( TRIGGER_HP0 );
					break;

				case 1:
					Animator.SetTrigger( TRIGGER_HP1 );
					break;

				case 2:
					Animator.SetTrigger( TRIGGER_HP2 );
					break;
			}
		}

		/// <summary>
		/// Builds four quads and leaves _Xbl null; the connectivity branch of Update touches only
		/// these four. The null checks let repeated calls reuse existing quads instead of stacking
		/// new ones.
		/// </summary>
		public void ShowConnectivity()
        {
			if (_Xul == null)
			{
				_Xul = AddConCube(-0.3f, 0.3f);
			}
			if (_Xu == null)
			{
				_Xu = AddConCube(0.0f, 0.35f);
			}
			if (_Xur == null)
			{
				_Xur = AddConCube(0.3f, 0.3f);
			}
			if (_Xb == null)
			{
				_Xb = AddCube(0.0f, -0.3f);
			}
		}

		/// <summary>
		/// Square quad of 0.15, parented to this view, at local z -0.45.
		/// </summary>
		private GameObject AddConCube(float x, float y)
        {
			GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Quad);
			cube.transform.SetParent(transform);
			cube.transform.localPosition = new Vector3(x, y, -0.45f);
			cube.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
			return cube;
		}

		public void ShowLocks()
		{
			if (_Xul == null)
			{
				_Xul = AddCube( -0.3f, 0.3f  );
			}
			if (_Xu == null)
			{
				_Xu = AddCube( 0.0f, 0.35f );
			}
			if (_Xur == null)
			{
				_Xur = AddCube( 0.3f, 0.3f );
			}
			if (_Xb == null)
			{
				_Xb = AddCube( 0.0f, -0.3f );
			}
			if (_Xbl == null)
			{
				_Xbl = AddCube( -0.3f, -0.3f );
			}
		}
		// Update is called once per frame
		void Update()
		{
			if (_Xul == null)
				return;

			// With both flags off nothing is toggled. In connectivity mode each quad follows one
			// bit of UpstreamConnection: a value of 5 (bits 1 and 4) shows _Xu and _Xur and hides
			// _Xul and _Xb.
			if (Match3Data.Global != null && Match3Data.Global.ShowLocks)
			{
				// Each quad is active exactly while its counter or gem condition holds for this
				// cell, so it hides again as soon as the lock clears.
				_Xul.SetActive(State.Cells[Dig.Row, Dig.Col].SwapLock > 0  );
				_Xu.SetActive( State.Cells[Dig.Row, Dig.Col].MatchLock > 0 );
				_Xur.SetActive( State.Cells[Dig.Row, Dig.Col].SpawnLock > 0 || State.Cells[Dig.Row, Dig.Col].FatigueLock > 0 );
				_Xb.SetActive( State.Cells[Dig.Row, Dig.Col].Gem != null && State.Cells[Dig.Row, Dig.Col].Gem.IsStatic );
				_Xbl.SetActive( State.Cells[Dig.Row, Dig.Col].Gem != null && (State.Cells[Dig.Row, Dig.Col].Gem.IsImmobilizedByBox || State.Cells[Dig.Row, Dig.Col].Gem.IsImmobilizedByChain) );
			}else if (Match3Data.Global != null && Match3Data.Global.ShowConnectivity)
			{
				//UP bit
				_Xu.SetActive(( State.Cells[Dig.Row, Dig.Col].UpstreamConnection & 1 ) != 0 );
				
				//UPLEFT bit
				_Xul.SetActive(( State.Cells[Dig.Row, Dig.Col].UpstreamConnection & 2 ) != 0 );

				//UPRIGHT bit
				_Xur.SetActive(( State.Cells[Dig.Row, Dig.Col].UpstreamConnection & 4 ) != 0 );

				//DOWN bit
				_Xb.SetActive(( State.Cells[Dig.Row, Dig.Col].UpstreamConnection & 8 ) != 0 );
			}
		}

		/// <summary>
		/// Quad 0.15 wide and 0.3 tall at local z -0.4.
		/// </summary>
		private GameObject AddCube( float x, float y )
		{
			GameObject cube = GameObject.CreatePrimitive( PrimitiveType.Quad );
			cube.transform.SetParent( transform );
			cube.transform.localPosition = new Vector3( x, y, -0.4f );
			cube.transform.localScale = new Vector3( 0.15f, 0.3f, 0.3f );
			return cube;
		}
	}
}
