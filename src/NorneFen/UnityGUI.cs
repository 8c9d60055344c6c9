/*
 * Provides a small immediate-mode GUI layer over Unity's GUILayout that must be called from an
 * OnGUI pass. A shared isEditor flag, set by BeginEditorGUI and cleared by EndEditorGUI or
 * BeginGUI, switches every widget between drawing and a pass-through mode that draws nothing and
 * returns the value it was given. Each widget lays itself out in its own horizontal row, indented
 * by indentLevel times INDENT_PIXEL, unless a BeginHorizontal block is open, in which case widgets
 * sit side by side in that row. Font size and GUI color changes are saved on stacks, so every
 * Begin call needs a matching End call in reverse order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// 간단한 GUI 엔진. 에디터와 빌드할 경우에 일관되게 GUI가 표현되도록 하기 위한 클래스
	/// </summary>
	public static class UnityGUI
	{
		/// <summary>
		/// 에디터에 있는지 여부
		/// </summary>
		public static bool isEditor { get; private set; }
		/// <summary>
		/// 들여쓰기 픽셀
		/// </summary>
		public const int INDENT_PIXEL = 10;

		/// <summary>
		/// 들여쓰기 레벨에 대한 프로퍼티
		/// </summary>
		public static int indentLevel
		{
			get { return mIndentLevel; }
			// The setter only stores the level; it is read by each widget when it draws, so a
			// change affects rows drawn after it in the same pass.
			set
			{
				mIndentLevel = value;
				if ( isEditor )
				{
				}
			}
		}

		/// <summary>
		/// 에디터 정보 출력 시작
		/// </summary>
		public static void BeginEditorGUI()
		{
			// While the flag is true, every widget skips drawing and returns its input unchanged,
			// and Button returns false.
			isEditor = true;
		}

		/// <summary>
		/// 에디터 정보 출력 끝
		/// </summary>
		public static void EndEditorGUI()
		{
			isEditor = false;
		}

		/// <summary>
		/// 게임 정보 출력 시작
		/// </summary>
		public static void BeginGUI()
		{
			isEditor = false;
		}

		/// <summary>
		/// 게임 정보 출력 끝
		/// </summary>
		public static void EndGUI()
		{
		}

		/// <summary>
		/// 폰트 사이즈 설정
		/// </summary>
		public static void SetFontSize( int fontSize )
		{
			// A size of 0 leaves every style untouched, since Unity treats 0 as the style's
			// default font size.
			if ( fontSize == 0 ) return;
			GUI.skin.label.fontSize = fontSize;
			GUI.skin.toggle.fontSize = fontSize;
			GUI.skin.textField.fontSize = fontSize;
			GUI.skin.button.fontSize = fontSize;
			GUI.skin.horizontalScrollbar.fontSize = fontSize;
			GUI.skin.horizontalScrollbarLeftButton.fontSize = fontSize;
			GUI.skin.horizontalScrollbarRightButton.fontSize = fontSize;
			GUI.skin.horizontalScrollbarThumb.fontSize = fontSize;
			GUI.skin.horizontalSlider.fontSize = fontSize;
			GUI.skin.horizontalSliderThumb.fontSize = fontSize;
			GUI.skin.verticalScrollbar.fontSize = fontSize;
			GUI.skin.verticalScrollbarDownButton.fontSize = fontSize;
			GUI.skin.verticalScrollbarThumb.fontSize = fontSize;
			GUI.skin.verticalScrollbarUpButton.fontSize = fontSize;
			GUI.skin.verticalSlider.fontSize = fontSize;
			GUI.skin.verticalSliderThumb.fontSize = fontSize;
			GUI.skin.verticalScrollbar.fontSize = fontSize;
			GUI.skin.scrollView.fontSize = fontSize;
			GUI.skin.textArea.fontSize = fontSize;
			GUI.skin.window.fontSize = fontSize;
			GUI.skin.box.fontSize = fontSize;
		}

		/// <summary>
		/// 폰트 사이즈 설정 시작
		/// </summary>
		public static void BeginFontSize( int fontSize )
		{
            // Past 1000 unmatched Begin calls the method logs an error and returns without pushing
            // or changing the size.
            if (mFontSizeQueue.Count > 1000) { LogMon.LogError( "UnityGUI.BeginFontSize() error : Please check Begin/End font size pair !!!" ); return; }
			// Only the label size is saved, and EndFontSize writes that one value back to every
			// style, so a pair restores all styles to the label's previous size.
			mFontSizeQueue.Push( GUI.skin.label.fontSize );
			
			if ( fontSize == 0 ) return;
			SetFontSize( fontSize );
		}

		/// <summary>
		/// 폰트 사이즈 설정 끝
		/// </summary>
		public static void EndFontSize()
		{
			// Stack.Pop throws InvalidOperationException on an empty stack, so this must follow a
			// BeginFontSize that pushed a value.
			int fontSize = mFontSizeQueue.Pop();
			SetFontSize( fontSize );
		}

		/// <summary>
		/// 색 설정 시작
		/// </summary>
		public static void BeginColor( Color color )
		{
            // Past 1000 saved colors the method logs an error and returns without pushing or
            // changing GUI.color.
            if (mColorQueue.Count > 1000) { LogMon.LogError("UnityGUI.BeginColor() error : Please check Begin/End font size pair !!!"); return; }
			mColorQueue.Push( GUI.color );
			GUI.color = color;
		}

		/// <summary>
		/// 색 설정 끝
		/// </summary>
		public static void EndColor()
		{
			// Restores the color saved by the most recent BeginColor; it throws on an empty stack
			// if no push happened.
			GUI.color = mColorQueue.Pop();
		}

		/// <summary>
		/// Label 정보 출력
		/// </summary>
		public static void Label( string label, string value = "" )
		{
			if ( !isEditor )
			{
				// Outside a BeginHorizontal block the widget opens its own row; inside one it
				// reuses the open row and adds no row of its own.
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				GUILayout.Label( label );
				// The value label is drawn only when non-empty, so the default empty argument
				// gives a single label.
				if ( !string.IsNullOrEmpty( value ) )
				{
					GUILayout.Label( value );
				}
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
			}
			else
			{
			}
		}

		public static void DrawTexture( Texture2D texture, float size )
		{
			if ( !texture ) return;
			// The rect keeps the texture's aspect ratio at the given height: a 200x100 texture
			// with size 50 reserves 50 * 200 / 100 = 100 by 50 pixels. The space is reserved even
			// in editor mode, where nothing is drawn into it.
			Rect rect = GUILayoutUtility.GetRect( size * texture.width / texture.height, size );
			if ( !isEditor )
			{
				GUI.DrawTexture( rect, texture, ScaleMode.ScaleToFit );
			}
			else
			{
			}
		}

		/// <summary>
		/// 값 출력
		/// </summary>
		public static void Text( string value )
		{
			if ( !isEditor )
			{
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				GUILayout.Label( value );
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
			}
			else
			{
			}
		}

		/// <summary>
		/// 실수 정보 출력
		/// </summary>
		public static float FloatField( string label, float value )
		{
			if ( !isEditor )
			{
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				GUILayout.Label( label );
				// The field text is rebuilt from value each pass, so the caller must store the
				// returned float for edits to persist.
				string v = GUILayout.TextField( value.ToString() );
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
				float result;
				// Text that does not parse, such as an empty field or "1.2.3", falls back to the
				// value passed in.
				if ( float.TryParse( v, out result ) )
				{
					return result;
				}
				else
				{
					return value;
				}
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// string 정보 출력
		/// </summary>
		public static string TextField( string label, string value )
		{
			if ( !isEditor )
			{
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				GUILayout.Label( label );
				string result = GUILayout.TextField( value );
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
				return result;
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// 정수 정보 출력
		/// </summary>
		public static int IntField( string label, int value )
		{
			if ( !isEditor )
			{
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				GUILayout.Label( label );
				string v = GUILayout.TextField( value.ToString() );
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
				int result;
				// Unparseable input, including numbers outside the int range, returns the original
				// value.
				if ( int.TryParse( v, out result ) )
				{
					return result;
				}
				else
				{
					return value;
				}
			}
			else
			{
				return value;
			}
		}

		public static uint UintField( string label, uint value )
		{
			if ( !isEditor )
			{
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				GUILayout.Label( label );
				string v = GUILayout.TextField( value.ToString() );
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
				uint result;
				// uint.TryParse fails on a minus sign or a value above uint.MaxValue, and the
				// original value is returned then.
				if ( uint.TryParse( v, out result ) )
				{
					return result;
				}
				else
				{
					return value;
				}
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// Vector2 정보 출력
		/// </summary>
		public static Vector2 Vector2Field( string label, Vector2 value )
		{
			if ( !isEditor )
			{
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				GUILayout.Label( label );
				string vx = GUILayout.TextField( value.x.ToString() );
				string vy = GUILayout.TextField( value.y.ToString() );
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
				float resultX, resultY;
				// Because of the short-circuit &&, one bad component makes the whole vector fall
				// back to the original value.
				if ( float.TryParse( vx, out resultX ) && float.TryParse( vy, out resultY ) )
				{
					return new Vector2( resultX, resultY );
				}
				else
				{
					return value;
				}
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// Vector3 정보 출력
		/// </summary>
		public static Vector3 Vector3Field( string label, Vector3 value )
		{
			if ( !isEditor )
			{
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				GUILayout.Label( label );
				string vx = GUILayout.TextField( value.x.ToString() );
				string vy = GUILayout.TextField( value.y.ToString() );
				string vz = GUILayout.TextField( value.z.ToString() );
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
				float resultX, resultY, resultZ;
				// All three components must parse; otherwise the original vector is returned
				// unchanged.
				if ( float.TryParse( vx, out resultX ) && float.TryParse( vy, out resultY ) && float.TryParse( vz, out resultZ ) )
				{
					return new Vector3( resultX, resultY, resultZ );
				}
				else
				{
					return value;
				}
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// Vector4 정보 출력
		/// </summary>
		public static Vector4 Vector4Field( string label, Vector4 value )
		{
			if ( !isEditor )
			{
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				GUILayout.Label( label );
				string vx = GUILayout.TextField( value.x.ToString() );
				string vy = GUILayout.TextField( value.y.ToString() );
				string vz = GUILayout.TextField( value.z.ToString() );
				string vw = GUILayout.TextField( value.w.ToString() );
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
				float resultX, resultY, resultZ, resultW;
				// All four components must parse; otherwise the original vector is returned
				// unchanged.
				if ( float.TryParse( vx, out resultX ) && float.TryParse( vy, out resultY ) && float.TryParse( vz, out resultZ ) && float.TryParse( vw, out resultW ) )
				{
					return new Vector4( resultX, resultY, resultZ, resultW );
				}
				else
				{
					return value;
				}
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// 토글 정보 출력
		/// </summary>
		public static bool Toggle( string label, bool value )
		{
			if ( !isEditor )
			{
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				// The label is drawn as the toggle's own text, not as a separate label before it.
				bool result = GUILayout.Toggle( value, label );
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
				return result;
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// Enum 정보 출력
		/// </summary>
		public static Enum EnumPopup( string label, Enum value )
		{
			if ( !isEditor )
			{
				// value must be non-null, since GetType is called on it directly.
				Type type = value.GetType();
				// Enum.GetNames and Enum.GetValues return entries in the same order, so index i in
				// the names matches index i in the values.
				string[] names = Enum.GetNames( type );
				Array values = Enum.GetValues( type );
				// If no value matches, for example a combination of flags, the first entry is
				// shown as selected.
				int index = 0;
				for ( int i = 0; i < values.Length; ++i )
				{
					Enum v = (Enum)values.GetValue( i );
					if ( v.Equals( value ) )
					{
						index = i;
						break;
					}
				}
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				// Setting xCount to the number of names puts every option in one row.
				int result = GUILayout.SelectionGrid( index, names, names.Length );
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
				if ( index != result )
				{
					// A new enum value is created only when the user clicked a different cell.
					return (Enum)values.GetValue( result );
				}
				else
				{
					return value;
				}
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// 버튼 정보 출력
		/// </summary>
		public static bool Button( string label )
		{
			if ( !isEditor )
			{
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				bool result = GUILayout.Button( label );
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
				return result;
			}
			else
			{
				// In editor mode a button can never report a click.
				return false;
			}
		}

		/// <summary>
		/// 슬라이더 정보 출력
		/// </summary>
		public static float Slider( string label, float value, float leftValue, float rightValue )
		{
			if ( !isEditor )
			{
				if ( !mIsHorizontal ) GUILayout.BeginHorizontal();
				GUILayout.Space( indentLevel * INDENT_PIXEL );
				GUILayout.Label( label );
				// GUILayout.HorizontalSlider keeps the result between leftValue and rightValue.
				float result = GUILayout.HorizontalSlider( value, leftValue, rightValue );
				if ( !mIsHorizontal ) GUILayout.EndHorizontal();
				return result;
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// 스크롤 뷰 시작
		/// </summary>
		public static Vector2 BeginScrollView( Vector2 value )
		{
			if ( !isEditor )
			{
				// Returns the new scroll position, which the caller must store and pass back on
				// the next pass.
				return GUILayout.BeginScrollView( value );
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// 스크롤 뷰 끝
		/// </summary>
		public static void EndScrollView()
		{
			if ( !isEditor )
			{
				GUILayout.EndScrollView();
			}
			else
			{
			}
		}

		/// <summary>
		/// 수평 블록 시작
		/// </summary>
		public static void BeginHorizontal()
		{
			// The flag is set in both modes so widgets inside the block skip opening their own
			// rows.
			mIsHorizontal = true;
			if ( !isEditor )
			{
				GUILayout.BeginHorizontal();
			}
			else
			{
			}
		}

		/// <summary>
		/// 수평 블록 끝
		/// </summary>
		public static void EndHorizontal()
		{
			// Clearing the flag lets the following widgets open their own rows again.
			mIsHorizontal = false;
			if ( !isEditor )
			{
				GUILayout.EndHorizontal();
			}
			else
			{
			}
		}

		/// <summary>
		/// 수직 블록 시작
		/// </summary>
		public static void BeginVertical()
		{
			if ( !isEditor )
			{
				GUILayout.BeginVertical();
			}
			else
			{
			}
		}

		/// <summary>
		/// 수직 블록 끝
		/// </summary>
		public static void EndVertical()
		{
			if ( !isEditor )
			{
				GUILayout.EndVertical();
			}
			else
			{
			}
		}

		/// <summary>
		/// Saved font sizes, last saved first out, so nested pairs restore in reverse order.
		/// </summary>
		static Stack<int> mFontSizeQueue = new Stack<int>();
		/// <summary>
		/// Saved GUI colors, popped by EndColor in reverse order of BeginColor.
		/// </summary>
		static Stack<Color> mColorQueue = new Stack<Color>();
		static int mIndentLevel;
		/// <summary>
		/// True between BeginHorizontal and EndHorizontal; every widget checks it to decide whether
		/// to wrap itself in a row.
		/// </summary>
		static bool mIsHorizontal;
	}
}
