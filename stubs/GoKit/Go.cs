// Stand-in for GoKit (Go, GoTweenConfig, GoUpdateType, GoTween): tweens a named float property or field over unscaled time.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum GoUpdateType
{
    TimeScaleIndependentUpdate
}

public class GoTweenConfig
{
    public string propertyName;
    public float endValue;
    public bool isRelative;

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative)
    {
        this.propertyName = propertyName;
        this.endValue = endValue;
        this.isRelative = isRelative;
        return this;
    }

    // Every tween here runs on unscaled time, the only update type the game asks for.
    public GoTweenConfig setUpdateType(GoUpdateType updateType)
    {
        return this;
    }
}

public class GoTween
{
    public object target;
    public float duration;
    public float elapsed;
    public bool isComplete;
    private GoTweenConfig config;
    private PropertyInfo property;
    private FieldInfo field;
    private float startValue;
    private float endValue;

    public GoTween(object target, float duration, GoTweenConfig config)
    {
        this.target = target;
        this.duration = duration;
        this.config = config;
        BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        property = target.GetType().GetProperty(config.propertyName, flags);
        if (property == null)
        {
            field = target.GetType().GetField(config.propertyName, flags);
        }
        startValue = getValue();
        endValue = config.isRelative ? startValue + config.endValue : config.endValue;
    }

    public string propertyName { get { return config.propertyName; } }

    private float getValue()
    {
        return property != null ? (float)property.GetValue(target, null) : (float)field.GetValue(target);
    }

    private void setValue(float value)
    {
        if (property != null) property.SetValue(target, value, null);
        else field.SetValue(target, value);
    }

    public void update(float deltaTime)
    {
        Object unityObject = target as Object;
        if (target is Object && unityObject == null)
        {
            // The target was destroyed, e.g. by a scene load.
            isComplete = true;
            return;
        }
        elapsed += deltaTime;
        float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1f;
        setValue(Mathf.Lerp(startValue, endValue, t));
        isComplete = t >= 1f;
    }
}

public class Go
{
    private static List<GoTween> tweens = new List<GoTween>();
    private static GoRunner runner;

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        // A new tween of the same property on the same target replaces the running one.
        for (int i = tweens.Count - 1; i >= 0; i--)
        {
            if (tweens[i].target == target && tweens[i].propertyName == config.propertyName)
            {
                tweens.RemoveAt(i);
            }
        }
        GoTween tween = new GoTween(target, duration, config);
        tweens.Add(tween);
        if (runner == null)
        {
            GameObject runnerGO = new GameObject("GoKitRunner");
            Object.DontDestroyOnLoad(runnerGO);
            runner = runnerGO.AddComponent<GoRunner>();
        }
        return tween;
    }

    public static void update(float deltaTime)
    {
        foreach (GoTween tween in tweens.ToArray())
        {
            tween.update(deltaTime);
            if (tween.isComplete)
            {
                tweens.Remove(tween);
            }
        }
    }
}

// Hidden driver of all tweens; lives on its own object that survives scene loads.
public class GoRunner : MonoBehaviour
{
    void Update()
    {
        Go.update(Time.unscaledDeltaTime);
    }
}
