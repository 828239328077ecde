/*
 * Computes how the board fits on screen for the current cameras. The constructor runs
 * CalculateLayout, which applies the perspective settings to the 3D camera, turns the design
 * height and PPU into world-unit screen sizes, and sizes the 2D camera to match. It then splits
 * the width into a HUD strip and a playable area, and places and scales the board inside the
 * playable area. Board scale follows the screen aspect between configured limits, unless the level
 * visuals set a fixed scale. CalculateLayout is public and overwrites every derived property each
 * time it runs.
 */
using System;
using UnityEngine;

namespace Quavinix.MatchThreeGame
{
	public class Layout : DisposableObject {
		// Parent
		public Match3View Parent { get; private set; }

		public Layout( Match3View parent ) {
			Parent = parent;

			CalculateLayout();
		}

		// These are defined in the CalculateLayout() function
		public float PPU{ get; private set; }
		public float Aspect { get; private set; }	   
		public float HeightUnits{ get; private set; }
		public float WidthUnits{ get; private set; }
		public float HudAreaWidthUnits{ get; private set; }
		public float PlayableAreaWidthUnits{ get; private set; }
		public float PlayableAreaCenterXUnits{ get; private set; }
		public Vector3 BoardPosition{ get; private set; }
		public float BoardScale{ get; private set; }
		public Vector3 BoardScaleVector{ get; private set; }
		public Vector3 SunVector{ get; private set; }
		public Vector3 BoardCenterWorldPosition{ get; private set; }

		// These are copies, to create more readable code.
		public BoardState	State				{ get { return Parent.State.Board; } }
		public BoardVisualsModel	Visuals 	{ get { return Parent.State.Model.Visuals; } }
		public int			Rows				{ get { return State.Model.Rows; } }
		public int			Columns				{ get { return State.Model.Columns; } }

		// These can be copies, because they're only set once, on loading
		public CameraUtil.DesignParameters CameraParameters { get { return Match3Data.Global.CameraParams; } }

		protected override void CustomDispose() {
			Parent = null;
		}

		public void CalculateLayout() {
			CameraUtil.ApplyPerspective( Parent.Camera3D, CameraParameters );

			PPU					= CameraParameters.PPU;
			Aspect				= Parent.Camera3D.aspect;
			// With DesignHeight 1536 and PPU 100, the height is 15.36 units; an aspect of 1.5
			// gives a width of 23.04.
			HeightUnits			= CameraParameters.DesignHeight / PPU;
			WidthUnits			= HeightUnits * Aspect;
			HudAreaWidthUnits				= WidthUnits * ( Match3Data.Global.HudLeftMarginPercent + Match3Data.Global.HudWidthPercent );
			PlayableAreaWidthUnits			= WidthUnits - HudAreaWidthUnits;
			// With the screen spanning -W/2 to W/2 and the HUD taking the left part of width H,
			// the playable area runs from -W/2+H to W/2, whose midpoint is H/2.
			PlayableAreaCenterXUnits		= HudAreaWidthUnits / 2f;

			// Orthographic size is half the visible height, so the 2D camera shows exactly
			// HeightUnits.
			Parent.Camera2D.orthographicSize = ( HeightUnits / 2.0f );

			// Span between the 4:3 and 16:10 aspects ( 16/10 - 4/3 = 4/15 ).
			float interpScale 		= ( ( ( Aspect ) - 4f / 3f ) / ( 4f / 15f ) );
			// Aspect 4:3 gives 0 and 16:10 gives 1; an aspect of about 1.467 gives 0.5, and
			// anything outside the range is clamped.
			interpScale = Mathf.Clamp( interpScale, 0, 1 );

			// With Min 0.8, Max 1.0 and interp 0.5, the scale is 0.9.
			BoardScale 				= Match3Data.Global.MinBoardScale + ( Match3Data.Global.MaxBoardScale - Match3Data.Global.MinBoardScale ) * interpScale;
			if( Visuals.UseScale ) {
				BoardScale = Visuals.Scale;
			}
			BoardScaleVector                           = new Vector3( BoardScale, BoardScale, BoardScale );
			// Centers the columns on the playable center. With 8 columns, scale 1 and center 2, px
			// is -1.5, so the cells span -1.5 to 5.5, with midpoint 2.
			float px            = PlayableAreaCenterXUnits - ( Columns ) * BoardScale / 2f + 0.5f * BoardScale;
			float py            = ( Rows ) * BoardScale / 2f;
			// Per-level offsets are added after the centering math.
			BoardPosition                              = new Vector3( px + State.Model.Visuals.OffsetX, py + State.Model.Visuals.OffsetY, 0 );
			BoardCenterWorldPosition = BoardPosition + new Vector3( Columns / 2f, -( Rows ) / 2f, 0 );
		}

		private void BuildGuides() {
			// Guides are created once; later calls return before adding spheres.
			if( _guides == null ) {
				_guides = ObjectUtil.CreateEmptyObject( "Guides", Parent.transform );
			}
			else { return; }

			//Upper left, upper right, lower left, centered guides for the design window
			AddSphere(  CameraParameters.DesignHeight / 2f / PPU * Aspect,  CameraParameters.DesignHeight / 2f / PPU );
			AddSphere(  CameraParameters.DesignHeight / 2f / PPU * Aspect, -CameraParameters.DesignHeight / 2f / PPU );
			AddSphere( -CameraParameters.DesignHeight / 2f / PPU * Aspect,  CameraParameters.DesignHeight / 2f / PPU );
			AddSphere( -CameraParameters.DesignHeight / 2f / PPU * Aspect, -CameraParameters.DesignHeight / 2f / PPU );

			//Upper left, upper right, lower left, centered guides across the visible window
			AddSphere( WidthUnits / 2, HeightUnits / 2 );
			AddSphere( WidthUnits / 2, -HeightUnits / 2 );
			AddSphere( -WidthUnits / 2, HeightUnits / 2 );
			AddSphere( -WidthUnits / 2, -HeightUnits / 2 );

			AddSphere( 0, 0 );

			AddSphere( PlayableAreaCenterXUnits, 0 );
		}

		private void AddSphere( float x, float y ) {
			GameObject s = GameObject.CreatePrimitive( PrimitiveType.Sphere );
			s.transform.position = new Vector3( x, y, 0 );
			s.transform.localScale = new Vector3( 0.3f, 0.3f, 0.3f );
			s.transform.SetParent( _guides.transform );
		}

		private void AddQuad( float x, float y, float sx, float sy ) {
			GameObject s = GameObject.CreatePrimitive( PrimitiveType.Quad );
			s.transform.position = new Vector3( x, y, 0 );
			s.transform.localScale = new Vector3( sx, sy, 1 );
			s.transform.SetParent( _guides.transform );
		}

		private GameObject _guides;
	}
}
