/*
 * Checks Foo as a state machine: Small, Medium and Big change the named State and the Acc value,
 * and a refused call throws InvalidOperationException and leaves State named Intermediate.
 */
using System;
using System.IO;
using Automatontest;
using Xunit;

public class FooTests
{
    [Fact]
    public void MainPrintsTheEnd()
    {
        // The finally block restores the old console writer even if Main throws, so later tests do
        // not write into this one.
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            Foo.Main();
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Equal("End of the automaton test!" + Environment.NewLine, output.ToString());
    }

    [Fact]
    public void TransitionsReachFinished()
    {
        var foo = new Foo();
        // Each row gives a call and the State name and Acc expected right after it; for example,
        // Medium(5) on a new Foo gives Grey and 20.
        var steps = new (Action<Foo> call, string state, int acc)[]
        {
            (f => f.Medium(5), "Grey", 20),
            (f => f.Small(3), "Red", 14),
            (f => f.Big(7), "Yellow", 15),
            (f => f.Medium(-100), "Red", -485),
            (f => f.Medium(0), "Grey", -486),
            (f => f.Big(4), "Yellow", -482),
            (f => f.Medium(600), "Grey", 153),
            (f => f.Medium(2), "Finished", 147),
        };
        foreach (var step in steps)
        {
            step.call(foo);
            Assert.Equal((step.state, step.acc), (foo.State.Name, foo.Acc));
        }
        // From Finished, Big is refused, and Small from Intermediate is refused too, leaving Acc
        // at 147.
        Assert.Throws<InvalidOperationException>(() => foo.Big(1));
        Assert.Equal("Intermediate", foo.State.Name);
        Assert.Throws<InvalidOperationException>(() => foo.Small(1));
        Assert.Equal(147, foo.Acc);
    }

    [Fact]
    public void SmallInRedIsRefused()
    {
        var foo = new Foo();
        foo.Small(1);
        Assert.Equal(("Red", 4), (foo.State.Name, foo.Acc));
        Assert.Throws<InvalidOperationException>(() => foo.Small(1));
        Assert.Equal("Intermediate", foo.State.Name);
        Assert.Throws<InvalidOperationException>(() => foo.Medium(1));
    }
}
