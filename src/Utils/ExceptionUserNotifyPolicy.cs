/*
 * Decides whether an exception should be shown to the user. The policy records the last exception
 * seen per exact type and holds rules grouped by rule class; ShouldNotifyUser asks every rule and
 * answers true only if all agree. DontShowIfLastEqualsRule hides an exception equal to the last
 * one recorded for its type. ShouldNotifyUser must therefore run before PostExceptionRaised for
 * the same instance, or the rule compares the exception with itself and hides it. Factory_ builds
 * rules bound to this policy and adds them.
 */
using System;
using System.Collections.Generic;

namespace Utils
{
  [Serializable]
  public partial class ExceptionUserNotifyPolicy
  {
    [Serializable]
    public abstract class AbstractRule : IRule
    {
      private ExceptionUserNotifyPolicy _policy;

      protected AbstractRule(ExceptionUserNotifyPolicy policy)
      {
        _policy = policy;
      }

      protected Exception GetLastException(Type type)
      {
        return _policy.GetLastException(type);
      }

      #region IRule Members

      public abstract bool ShouldNotifyUser(Exception ex);

      public abstract bool JoinWith(IRule rule);

      #endregion
    }

    public partial class DontShowIfLastEqualsRule : AbstractRule
    {
      #region DontShowIfLastEqualsRule Members

      public DontShowIfLastEqualsRule(ExceptionUserNotifyPolicy policy, Type type)
        : base(policy)
      {
        fillExceptionTypes(new[] { type });
      }

      /// <summary>
      /// Types are keyed by themselves; a type joined again is held once.
      /// </summary>
      private Dictionary<Type, Type> _exceptionTypes;

      private void fillExceptionTypes(IEnumerable<Type> exceptions)
      {
        _exceptionTypes = new Dictionary<Type, Type>();
        foreach (var ex in exceptions)
        {
          _exceptionTypes.Add(ex, ex);
        }
      }
      #endregion

      #region IRule Members

      public override bool ShouldNotifyUser(Exception ex)
      {
        // Matching is on the exact runtime type, so a subclass of a listed type is not suppressed.
        Type t = ex.GetType();

        if (_exceptionTypes.ContainsKey(t))
        {
          Exception last = GetLastException(t);

          // Exception does not override Equals, so unless a derived type does, only the very same
          // instance counts as equal; a null last exception, as after PostExceptionNotRaised,
          // means notify.
          return last == null || !last.Equals(ex);
        }
        return true;
      }

      public override bool JoinWith(IRule rule)
      {
        var dontShowRule = rule as DontShowIfLastEqualsRule;
        
        if (dontShowRule != null)
        {
          // Merges the other rule's types into this one, then returns false, so AddRule also
          // appends the other rule to the list.
          foreach (var t in dontShowRule._exceptionTypes.Values)
          {
            _exceptionTypes[t] = t;
          }
        }

        return false;
      }
      #endregion
    }

    public interface IRule
    {
      bool ShouldNotifyUser(Exception ex);

      bool JoinWith(IRule rule);
    }

    [Serializable]
    public class Factory_
    {
      private ExceptionUserNotifyPolicy _policy;

      public Factory_(ExceptionUserNotifyPolicy policy)
      {
        _policy = policy;
      }

      public void AddDontShowIfLastEqualsRule(Type type)
      {
        _policy.AddRule(new DontShowIfLastEqualsRule(this._policy, type));
      }
    }

    private Dictionary<Type, List<IRule>> _rules = new Dictionary<Type, List<IRule>>();
    private ExceptionUserNotifyPolicy.Factory_ _factory;
    private Dictionary<Type, Exception> _lastExceptions = new Dictionary<Type, Exception>();

    public ExceptionUserNotifyPolicy()
    {
      _factory = new ExceptionUserNotifyPolicy.Factory_(this);
    }

    public void PostExceptionRaised(Exception exception)
    {
      if (exception == null)
        return;

      Type key = exception.GetType();

      _lastExceptions[key] = exception;
    }
    public void PostExceptionNotRaised(Type exceptionType)
    {
      // Storing null clears the record, so the next exception of that type passes
      // DontShowIfLastEqualsRule.
      _lastExceptions[exceptionType] = null;
    }

    public void AddRule(IRule rule)
    {
      Type tkey = rule.GetType();

      List<IRule> rules;
      // Rules are grouped by their runtime class. A later rule of a class already present is
      // offered to rules[0] first and is appended only when JoinWith returns false.
      bool isAdd = !_rules.TryGetValue(tkey, out rules);

      if (rules == null)
      {
        rules = new List<IRule>();
        _rules[tkey] = rules;
      }
      else
      {
        if (!rules[0].JoinWith(rule))
        {
          isAdd = true;
        }
      }

      if(isAdd)
        rules.Add(rule);
    }

    protected Exception GetLastException(Type type)
    {
      Exception res;
      _lastExceptions.TryGetValue (type, out res);
      return res;
    }

    public bool ShouldNotifyUser(Exception exception)
    {
      if (exception == null)
        return true;

      bool shouldNotifyUser = true;
      foreach (var rulesList in _rules.Values)
      {
        foreach (var rule in rulesList)
        {
          // The &= operator evaluates every rule, even after one has returned false.
          shouldNotifyUser &= rule.ShouldNotifyUser(exception);
        }
      }
      return shouldNotifyUser;
    }

    public ExceptionUserNotifyPolicy.Factory_ Factory
    {
      get { return this._factory; }
    }
  }
}
