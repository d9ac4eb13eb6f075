/*
 * Implements the states of the Foo automaton as stateless classes that route the inputs Big,
 * Medium and Small to Foo's handler for that state and input. Foo is passed in, so one shared
 * instance per state serves every object. Foo's public methods forward to the current state
 * object, and the handler reached there does the work and picks the next state. Finished and
 * Intermediate throw InvalidOperationException on any input.
 */
using System;

namespace Automatontest
{
    partial class Foo
    {
	    #region IFoo_State
	    /// <summary>
	    /// Contract every state implements; Name lets callers and tests identify the current state
	    /// without comparing instances.
	    /// </summary>
	    public interface IFoo_State
	    {
		    string Name { get; }
			void Big(Foo obj, int value);
			void Medium(Foo obj, int value);
			void Small(Foo obj, int value);
	    }
	    #endregion
	    #region Yellow_State_Definition
	    /// <summary>
	    /// Initial state of every Foo, set by the initializer of _state.
	    /// </summary>
	    private class Yellow_State_Definition : IFoo_State
	    {
		    public string Name => "Yellow";
			public void Big(Foo obj, int value)
			{
				obj.Yellow_Big(value);
			}
			public void Medium(Foo obj, int value)
			{
				obj.Yellow_Medium(value);
			}
			public void Small(Foo obj, int value)
			{
				obj.Yellow_Small(value);
			}
	    }
	    #endregion
	    #region Grey_State_Definition
	    private class Grey_State_Definition : IFoo_State
	    {
		    public string Name => "Grey";
			public void Big(Foo obj, int value)
			{
				obj.Grey_Big(value);
			}
			public void Medium(Foo obj, int value)
			{
				obj.Grey_Medium(value);
			}
			public void Small(Foo obj, int value)
			{
				obj.Grey_Small(value);
			}
	    }
	    #endregion
	    #region Red_State_Definition
	    private class Red_State_Definition : IFoo_State
	    {
		    public string Name => "Red";
			public void Big(Foo obj, int value)
			{
				obj.Red_Big(value);
			}
			public void Medium(Foo obj, int value)
			{
				obj.Red_Medium(value);
			}
			public void Small(Foo obj, int value)
			{
				obj.Red_Small(value);
			}
	    }
	    #endregion
	    #region Finished_State_Definition
	    /// <summary>
	    /// Reached from Grey on Medium and never left, so after it every input throws.
	    /// </summary>
	    private class Finished_State_Definition : IFoo_State
	    {
		    public string Name => "Finished";
			public void Big(Foo obj, int value)
			{
				throw new InvalidOperationException("The 'Foo' object is in the finished state.");
			}
			public void Medium(Foo obj, int value)
			{
				throw new InvalidOperationException("The 'Foo' object is in the finished state.");
			}
			public void Small(Foo obj, int value)
			{
				throw new InvalidOperationException("The 'Foo' object is in the finished state.");
			}
	    }
	    #endregion
	    #region Intermediate_State_Definition
	    /// <summary>
	    /// Held while a handler runs, so a nested call on the same object during a transition
	    /// throws here; a handler that throws before assigning a state leaves the object here for
	    /// good.
	    /// </summary>
	    private class Intermediate_State_Definition : IFoo_State
	    {
		    public string Name => "Intermediate";
			public void Big(Foo obj, int value)
			{
				throw new InvalidOperationException("The 'Foo' object is in the intermediate state.");
			}
			public void Medium(Foo obj, int value)
			{
				throw new InvalidOperationException("The 'Foo' object is in the intermediate state.");
			}
			public void Small(Foo obj, int value)
			{
				throw new InvalidOperationException("The 'Foo' object is in the intermediate state.");
			}
	    }
	    #endregion
    }
}
