/*
 * Implements the automaton's transitions and a self-test. Each public input saves the current
 * state, parks the object in Intermediate_State, then dispatches to the state object, which calls
 * back a private handler that must assign _state or throw. Handlers change _acc through Add,
 * Subtract and Multiply, and only Add also records the value on _stack, which Yellow_Medium scans.
 * Main drives one path through the states and checks state and total after each step.
 */
using System;
using System.Collections.Generic;

namespace Automatontest
{
    partial class Foo
    {
        /// <summary>
        /// Running total; starts at zero, so Multiply on a fresh object leaves it zero.
        /// </summary>
        private int _acc = 0;
        /// <summary>
        /// Values passed to Add, oldest first; Subtract and Multiply leave it unchanged.
        /// </summary>
        private readonly List<int> _stack = new List<int>();

        public int Acc => _acc;

        public Foo()
        {
            
        }
        
        public void Big(int value)
        {
            // The state is captured before Intermediate_State replaces it, so the handler sees the
            // real state while any re-entrant call throws.
            var current = _state;
            _state = Intermediate_State;
            current.Big(this, value);
        }

        public void Medium(int value)
        {
            var current = _state;
            _state = Intermediate_State;
            current.Medium(this, value);
        }

        public void Small(int value)
        {
            var current = _state;
            _state = Intermediate_State;
            current.Small(this, value);
        }

        private void Grey_Small(int value)
        {
            Grey_default(value);
        }

        /// <summary>
        /// Throws with _state still Intermediate_State, so the object then rejects all further
        /// input.
        /// </summary>
        private void Red_Small(int value)
        {
            throw new InvalidOperationException("Foo: Method 'Small' is not expected in state 'Red'.");
        }
        
        public static void Main()
        {
            Foo foo = new Foo();
            
            Assert(foo.State.Name == "Yellow");
            Assert(foo.Acc == 0);
            
            foo.Big(10);
            
            Assert(foo.State.Name == "Yellow");
            Assert(foo.Acc == 0);
            
            // Yellow_Small: 0 * 10 stays 0, then 10 is added four times, giving 40.
            foo.Small(10);
            
            Assert(foo.State.Name == "Red");
            Assert(foo.Acc == 40);
            
            foo.Medium(1000);
            
            Assert(foo.State.Name == "Grey");
            Assert(foo.Acc == 39);
            
            foo.Big(15);
            
            Assert(foo.State.Name == "Yellow");
            Assert(foo.Acc == 189);
            
            // Yellow_Medium: Add(11) makes 200; the scan of 10,10,10,10,150 gives 10 + 4*5 = 30,
            // then 150 divides by 3 for +20, so 50 is added and 250 results.
            foo.Medium(11);
            
            Assert(foo.State.Name == "Grey");
            Assert(foo.Acc == 250);
            
            Console.WriteLine("End of the automaton test!");
        }

        private void Add(int value)
        {
            _acc += value;
            _stack.Add(value);
        }

        private static void Assert(bool condition)
        {
            if (!condition) throw new Exception("Assertion failed.");
        }

        private void Grey_Big(int value)
        {
            if (value == 5)
                Add(500);
            else if (value == 15)
                Add(150);
            else
                Add(value);
            
            _state = Yellow_State;
        }

        private void Grey_Medium(int value)
        {
            Subtract(value * 3);
            _state = Finished_State;
        }

        private void Grey_default(int value)
        {
            Subtract(value * 2);
            _state = Red_State;
        }

        private void Red_Big(int value)
        {
            Add(1);
            _state = Yellow_State;
        }

        private void Red_Medium(int value)
        {
            Subtract(1);
            _state = Grey_State;
        }

        private void Subtract(int value)
        {
            _acc -= value;
        }

        private void Yellow_Big(int value)
        {
            _state = Yellow_State;
        }

        private void Yellow_Medium(int value)
        {
            Add(value);
            // Only a positive total after adding value leads to Grey; zero or negative goes to
            // Red.
            if (_acc > 0) {
                int total = 10;
                // Starts from 10, adds 5 per entry not divisible by 3 and stops with +20 at the
                // first multiple of 3.
                foreach (int x in _stack) {
                    if (x % 3 == 0) {
                        total += 20;
                        break;
                    } else
                        total += 5;
                }
                Add(total);
                _state = Grey_State;
            } else {
                // Four passes, so a value of at most 10 is added four times and a larger one adds
                // nothing.
                for (int i = 3; i >= 0; i--) {
                    if (value <= 10)
                        Add(value);
                }
                _state = Red_State;
            }
        }

        private void Yellow_Small(int value)
        {
            Multiply(value);
            for (int i = 3; i >= 0; i--) {
                if (value <= 10)
                    Add(value);
            }
            _state = Red_State;
        }

        private void Multiply(int value)
        {
            _acc *= value;
        }

        /// <summary>
        /// Shared by every Foo instance; the state classes hold no fields and take the object as a
        /// parameter.
        /// </summary>
        public static readonly IFoo_State Yellow_State = new Yellow_State_Definition();
        public static readonly IFoo_State Grey_State = new Grey_State_Definition();
        public static readonly IFoo_State Red_State = new Red_State_Definition();
        public static readonly IFoo_State Finished_State = new Finished_State_Definition();
        public static readonly IFoo_State Intermediate_State = new Intermediate_State_Definition();
        public IFoo_State State => _state;
        private IFoo_State _state = Yellow_State;
    }
}
