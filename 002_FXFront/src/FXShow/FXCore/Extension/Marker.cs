/*
 * Describes markers drawn over a model on the player's marker pane, and the commands that show,
 * hide and remove them by an integer id read from the command stream. ShowCommand reads the id, a
 * line style, a marker type code and the command parameters, in that order, and registers itself
 * on the character only if every read succeeds. The hide and remove commands read just the id.
 * While rendering, all three do nothing and report success; while playing, they act on the marker
 * pane of a player context.
 */
using CSExtension;

using static FXCore.Logger;

namespace FXCore {
	///<summary>マーカ</summary>
	public class Marker {
		public readonly Model model;
		public readonly int id;
		public readonly MType markerType;
		public readonly StyleSpec.LineStyle lineStyle;
		/// <summary>
		/// Cache filled on the first read of shape.
		/// </summary>
		private Shape __shape;

		public Marker(Model model, int id, MType markerType, StyleSpec.LineStyle lineStyle) {
			this.model=model;
			this.id=id;
			this.markerType=markerType;
			this.lineStyle=lineStyle;
		}

		/* 描画 */
		public Shape shape {
			get {
				// The shape is built once per Marker, and later reads return the cached value.
				// Underline and ripple underline share one path, as do frame and circle frame, so
				// each pair gets the same shape. paintOver adds nothing to the builder.
				if (__shape==null) {
					var S=new ShapeBuilder();
					switch (markerType) {
						case MType.cross: {
							_=S+ShapeBuilder.R(0,0)-ShapeBuilder.B(0,0)+(0.0,0.0)-ShapeBuilder.RB(0,0);
							break;
						}
						case MType.slash: {
							_=S+ShapeBuilder.R(0,0)-ShapeBuilder.B(0,0);
							break;
						}
						case MType.underline:
						case MType.rippleUnderline: {
							_=S+ShapeBuilder.B(0,0)-ShapeBuilder.RB(0,0);
							break;
						}
						case MType.frame:
						case MType.circleFrame: {
							_=S+(0.0,0.0)-ShapeBuilder.B(0,0)+(0.0,0.0)-ShapeBuilder.R(0,0)-ShapeBuilder.RB(0,0)+ShapeBuilder.B(0,0)-ShapeBuilder.RB(0,0);
							break;
						}
						case MType.paintOver: {
							Assert.DebugFalse();
							break;
						}
					}
					__shape=S.buildShape();
				}
				return __shape;
			}
		}

		public enum MType {
			underline,
			rippleUnderline,
			frame,
			circleFrame,
			paintOver,
			cross,
			slash,
		}
		/// <summary>
		/// Codes 0x3b00 through 0x3b06 map one to one onto MType in declaration order. Any other
		/// code returns null, which makes readMarkerType fail.
		/// </summary>
		public static MType? applyType(int mark) {
			switch (mark) {
				case 0x3b00: return MType.underline;
				case 0x3b01: return MType.rippleUnderline;
				case 0x3b02: return MType.frame;
				case 0x3b03: return MType.circleFrame;
				case 0x3b04: return MType.paintOver;
				case 0x3b05: return MType.cross;
				case 0x3b06: return MType.slash;
				default: {
					Assert.DebugFalse();
					return null;
				}
			}
		}

		//[実装クラス]

		public class MarkerCommand : CharacterCommand {
			protected MarkerCommand(Character character):base(character,true) {
			}

			public int markerId {get; private set;}

			/// <summary>
			/// On success the command adds itself to the character and returns true. A missing id
			/// returns null, so the caller sees a parse failure with no assert.
			/// </summary>
			public override bool? parseCommand(Character character, Stream stream) {
				var R=readMarkerId(stream);
				if (R!=null) {
					character.addCommand(this);
					return true;
				}
				return null;
			}
			protected bool? readMarkerId(Stream stream) {
				bool? R=null;
				var markerId=stream.readInt();
				if (markerId!=null) {
					this.markerId=markerId.Value;
					R=true;
				}
				return R;
			}
		}

		///<summary>マーカ表示コマンド</summary>
		public class ShowCommand : MarkerCommand {
			public ShowCommand(Character character):base(character) {
			}
			/* パース */
			private StyleSpec.LineStyle? __lineStyle;
			private MType? __markerType;
			/// <summary>
			/// Valid only after a successful parseCommand; before that the debug assert fires and
			/// reading Value on a null Nullable throws InvalidOperationException.
			/// </summary>
			public StyleSpec.LineStyle lineStyle {
				get {
					Assert.Debug(__lineStyle!=null);
					return __lineStyle.Value;
				}
			}
			public MType markerType {
				get {
					Assert.Debug(__markerType!=null);
					return __markerType.Value;
				}
			}
			private bool? readLineStyle(Stream stream) {
				if (Reader.readLineStyle(stream) is StyleSpec.LineStyle lineStyle) {
					__lineStyle=lineStyle;
					return true;
				}
				return null;
			}
			private bool? readMarkerType(Stream stream) {
				// The type code is read as a short and then matched by applyType.
				if (stream.readShort() is int @short) {
					if (Marker.applyType(@short) is MType type) {
						__markerType=type;
						return true;
					}
				}
				return null;
			}
			public override bool? parseCommand(Character character, Stream stream) {
				// Each read runs only while the previous one returned non-null, so the stream is
				// consumed in a fixed order and parsing stops at the first failure.
				var R=this.readMarkerId(stream);
				if (R!=null) {
					R=this.readLineStyle(stream);
				}
				if (R!=null) {
					R=this.readMarkerType(stream);
				}
				if (R!=null) {
					R=this.parseCommandParams(character, stream);
				}
				if (R!=null) {
					character.addCommand(this);
					return true;
				}
				Assert.DebugFalse();
				return R;
			}
			/* レンダリング */
			public override bool execute(CharacterRenderer.Context context) {
				if (!context.forRender) {
					if (context is CharacterPlayer.PContext pcontext) {
						if (pcontext.markerPane is MarkerPane markerPane) {
							var parameterModels=this.parameterModels(context);
							// The marked model must be exactly one non-null parameter. The marker
							// keeps this command's id so that hide and remove commands can find
							// it.
							if (parameterModels.Count==1 && parameterModels[0]!=null) {
								markerPane.showMarker(new Marker(parameterModels[0],markerId,markerType,lineStyle));
							} else {
								Assert.DebugFalse();
								return false;
							}
						}
					} else {
						Assert.DebugFalse();
						return false;
					}
				}
				return true;
			}
		}
		///<summary>マーカ非表示コマンド</summary>
		public class HideCommand : MarkerCommand {
			public HideCommand(Character character):base(character) {
			}
			/* レンダリング */
			public override bool execute(CharacterRenderer.Context context) {
				if (!context.forRender) {
					if (context is CharacterPlayer.PContext pcontext) {
						if (pcontext.markerPane is MarkerPane markerPane) {
							// The marker is found only by the id parsed for this command, which
							// has to match the id of the command that showed it.
							markerPane.hideMarker(markerId);
						}
					} else {
						Assert.DebugFalse();
						return false;
					}
				}
				return true;
			}
		}
		///<summary>マーカ消去コマンド</summary>
		public class RemoveCommand : MarkerCommand {
			public RemoveCommand(Character character):base(character) {
			}
			/* レンダリング */
			public override bool execute(CharacterRenderer.Context context) {
				if (!context.forRender) {
					if (context is CharacterPlayer.PContext pcontext) {
						if (pcontext.markerPane is MarkerPane markerPane) {
							markerPane.removeMarker(markerId);
						}
					} else {
						Assert.DebugFalse();
						return false;
					}
				}
				return true;
			}
		}
	}
}
