/*
 * DependencyWatch records every distinct container and property pair reported through
 * NotifyDependency while a watch is open, using one static list. Creating a watch saves the
 * previous list and installs a fresh one (or null for a watch with no set), and Dispose hands the
 * recorded list to DependencySet.Update before restoring the previous list. Watches therefore nest
 * like a stack and must be disposed in reverse order of creation. DependencySet turns the recorded
 * pairs into PropertyChanged subscriptions and raises OnChanged when a watched property changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct DependencyWatch : IDisposable
{
    public struct Dependency
    {
        public INotifyPropertyChanged Container;
        public string                 PropertyName;
    }

    /// <summary>
    /// Null when no watch is open or the innermost watch has no set; NotifyDependency then records
    /// nothing.
    /// </summary>
    private static List<Dependency> dependencies;

    private List<Dependency> oldDepsList;
    private DependencySet    set;

    public DependencyWatch(DependencySet _set)
    {
        set = _set;
        oldDepsList = dependencies;
        // A Null() watch installs null here, so reads made inside it are not recorded by any outer
        // watch either.
        dependencies = (set != null ? new List<Dependency>() : null);
    }

    public List<Dependency> GetDependencies()
    {
        return dependencies;
    }

    public void Dispose()
    {
        // Skipped for a watch with no set, which only suspends recording.
        if (set != null)
            DependencySet.Update(set, dependencies);

        dependencies = oldDepsList;
    }

    public static void NotifyDependency(INotifyPropertyChanged container, string name)
    {
        if (dependencies != null)
        {
            // Linear search keeps each pair once, so reading the same property twice adds one
            // subscription.
            for (int i = 0; i < dependencies.Count; i++)
            {
                var dep = dependencies[i];
                if (dep.Container == container && dep.PropertyName == name)
                    return;
            }

            dependencies.Add(new Dependency{ Container = container, PropertyName = name });
        }
    }

    public static DependencyWatch Watch(DependencySet set)
    {
        // The error is only logged, and the returned watch then behaves like Null().
        if (set == null)
            Debug.LogError("Allocate a new DependencySet before calling Watch()!");

        return new DependencyWatch(set);
    }

    public static DependencyWatch Null()
    {
        return new DependencyWatch(null);
    }
}

public class DependencySet : IDisposable
{
    public class Dependency : IDisposable
    {
        public DependencySet       Set;
        public INotifyPropertyChanged Container;
        public string              PropertyName;

        public Dependency(DependencySet set, DependencyWatch.Dependency dependency)
        {
            Set          = set;
            Container    = dependency.Container;
            PropertyName = dependency.PropertyName;

            // Each Dependency holds one subscription, which must be removed through Dispose.
            Container.PropertyChanged += Container_PropertyChanged;
        }

        public void Dispose()
        {
            Container.PropertyChanged -= Container_PropertyChanged;

        }

        private void Container_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to other properties of the same container are ignored.
            if (e.PropertyName == PropertyName)
                Set.NotifyChanged();
        }
    }

    public event Action OnChanged;

    private List<Dependency> dependencies;

    public DependencySet() { }

    public DependencySet(Action onChanged)
    {
        OnChanged += onChanged;
    }

    public static void Update(DependencySet set, List<DependencyWatch.Dependency> watchDeps)
    {
        if (set.dependencies == null)
            set.dependencies = new List<Dependency>();

        var deps = set.dependencies;
        // Old subscriptions are all removed before the new ones are made, so a property recorded
        // again is subscribed exactly once.
        for (int i = 0; i < deps.Count; i++)
            deps[i].Dispose();

        deps.Clear();

        if (watchDeps != null)
        {
            for (int i = 0; i < watchDeps.Count; i++)
                deps.Add(new Dependency(set, watchDeps[i]));
        }
    }

    private void NotifyChanged()
    {
        if (OnChanged != null)
            OnChanged();
    }

    public void Dispose()
    {
        // Passing null leaves the set with no subscriptions.
        Update(this, null);
    }

    public override string ToString()
    {
        return $"{(dependencies != null ? dependencies.Count : 0)} dependencies";
    }

    public DependencyWatch Watch() => new DependencyWatch(this);
}
