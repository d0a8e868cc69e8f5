/*
 * Kills DOTween tweens and sequences, optionally completing them first, and clears the caller's
 * reference through ref, so a second call on the same field does nothing.
 */
using UnityEngine;
using DG.Tweening;

namespace CannonRun
{
	/// <summary>
	/// Game utility.
	/// </summary>
	public static class GameUtils
	{
		public static void KillTween(ref Tweener _tweener, bool _complete)
		{
			if(_tweener != null) {
				_tweener.Kill(_complete);
			}
			
			_tweener = null;
		}
		
		public static void KillTween(ref Tween _tween, bool _complete)
		{
			if(_tween != null) {
				_tween.Kill(_complete);
			}
			
			_tween = null;
		}
		
		public static void KillSequence(ref Sequence _sequence, bool _complete)
		{
			if(_sequence != null) {
				_sequence.Kill(_complete);
			}
			
			_sequence = null;
		}
	}
}
