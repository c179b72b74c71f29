// Stand-in for MonoGame.Extended.Tweening, which the NuGet registry here does not serve:
// tweens of a Vector2 field, with easing, repeats and reversal.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Tweening;

public class Tweener {
    private readonly List<Tween> _tweens = new();

    // A new tween of a member replaces the one that is running on it.
    public Tween TweenTo<TTarget>(TTarget target, Expression<Func<TTarget, Vector2>> expression, Vector2 toValue, float duration) where TTarget : class {
        // Only a field works: a property in the expression throws InvalidCastException here,
        // unlike MonoGame.Extended, which tweens properties too.
        var field = (FieldInfo) ((MemberExpression) expression.Body).Member;
        _tweens.RemoveAll(tween => tween.Target == target && tween.Field == field);
        var added = new Tween(target, field, toValue, duration);
        _tweens.Add(added);
        return added;
    }

    public void Update(float elapsedSeconds) => _tweens.RemoveAll(tween => !tween.Update(elapsedSeconds));
}

public class Tween {
    internal readonly object Target;
    internal readonly FieldInfo Field;
    private readonly float _duration;
    private Vector2 _from, _to;
    private float _elapsed;
    private bool _repeat, _reverse;
    private Func<float, float> _easing = value => value;

    internal Tween(object target, FieldInfo field, Vector2 toValue, float duration) {
        Target = target;
        Field = field;
        _from = (Vector2) field.GetValue(target);
        _to = toValue;
        _duration = duration;
    }

    public Tween RepeatForever() {
        _repeat = true;
        return this;
    }

    public Tween AutoReverse() {
        _reverse = true;
        return this;
    }

    public Tween Easing(Func<float, float> easing) {
        _easing = easing;
        return this;
    }

    // Sets the member to where the tween has come; false once it is done.
    internal bool Update(float elapsedSeconds) {
        _elapsed += elapsedSeconds;
        if (_repeat && _elapsed >= _duration) {
            _elapsed %= _duration;
            if (_reverse)
                (_from, _to) = (_to, _from);
        }
        var progress = Math.Min(_elapsed / _duration, 1);
        Field.SetValue(Target, Vector2.Lerp(_from, _to, _easing(progress)));
        return _repeat || progress < 1;
    }
}

public static class EasingFunctions {
    // Overshoots a little before it settles on 1.
    public static float BackOut(float value) {
        const float overshoot = 1.70158f;
        var rest = value - 1;
        return 1 + (overshoot + 1) * rest * rest * rest + overshoot * rest * rest;
    }
}
