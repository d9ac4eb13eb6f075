/*
 * Runs the store checks against the Bar type from the run-aliased assembly, which hands out
 * departments and employees as IDepartment and IEmployee and gives each department an Employees
 * list. The tests check that this list follows inserts, moves and deletes, and that ids, titles
 * and employee names keep the same rules as the other Bar.
 */
extern alias run;
using System;
using System.Collections.Generic;
using Xunit;
using Bar = run::Bar;

public class RunBarTests
{
  [Fact]
  public void MainRunsToItsEnd()
  {
    Bar.Main();
  }

  [Fact]
  public void DepartmentsListTheirEmployees()
  {
    Bar db = new Bar();
    Bar.IDepartment sales = db.InsertDepartment(0, "Sales");
    Bar.IDepartment it = db.InsertDepartment(0, "IT");
    Bar.IEmployee mark = db.InsertEmployee(0, "Mark", sales);
    Bar.IEmployee john = db.InsertEmployee(0, "John", sales);
    // Employees are listed in insertion order, and moving mark takes him out of sales and into it.
    Assert.Equal(new[] { mark, john }, sales.Employees);
    db.SetEmployeeDepartment(mark, it);
    Assert.Equal(new[] { john }, sales.Employees);
    Assert.Equal(new[] { mark }, it.Employees);
    // Sales still holds john, so the delete is refused; once john is deleted, the list is empty
    // and the department can go.
    Assert.Throws<ArgumentException>(() => db.DeleteDepartment(sales));
    Assert.Same(sales, db.GetDepartment(sales.Id));
    db.DeleteEmployee(john);
    Assert.Empty(sales.Employees);
    db.DeleteDepartment(sales);
    Assert.Null(db.GetDepartment(sales.Id));
    // The id of a live department cannot be reused, and the title IT stays taken until that
    // department is renamed.
    Assert.Throws<ArgumentException>(() => db.InsertDepartment(it.Id, "Ops"));
    Assert.Throws<ArgumentException>(() => db.InsertDepartment(0, "IT"));
    Bar.IDepartment ops = db.InsertDepartment(0, "Ops");
    Assert.Throws<ArgumentException>(() => db.SetDepartmentTitle(ops, "IT"));
    db.SetDepartmentTitle(it, "Tech");
    Assert.Same(it, db.FindDepartmentByTitle("Tech"));
    Assert.Null(db.FindDepartmentByTitle("IT"));
  }

  [Fact]
  public void Employees()
  {
    Bar db = new Bar();
    Bar.IDepartment sales = db.InsertDepartment(0, "Sales");
    Bar.IEmployee mark = db.InsertEmployee(0, "Mark", sales);
    db.InsertEmployee(0, "John", sales);
    Assert.Same(mark, db.FindEmployeeByDepartmentName(sales, "Mark"));
    Assert.Throws<ArgumentException>(() => db.InsertEmployee(0, "John", sales));
    Assert.Throws<ArgumentException>(() => db.SetEmployeeName(mark, "John"));
    db.SetEmployeeName(mark, "Marc");
    Assert.Null(db.FindEmployeeByDepartmentName(sales, "Mark"));
    Assert.Same(mark, db.FindEmployeeByDepartmentName(sales, "Marc"));
    Bar.IDepartment gone = db.InsertDepartment(0, "Gone");
    db.DeleteDepartment(gone);
    // A deleted department is refused as an employee's department, and the failed insert leaves
    // the count at 2.
    Assert.Throws<ArgumentException>(() => db.InsertEmployee(0, "Jack", gone));
    Assert.Equal(2, db.EmployeeCount());
  }

  [Fact]
  public void Assertions()
  {
    Bar.Equal(new[] { 1, 2 }, new List<int> { 1, 2 });
    Assert.Equal("Collections have different sizes", Assert.Throws<Exception>(() => Bar.Equal(new[] { 1 }, new[] { 1, 2 })).Message);
    Assert.Throws<Exception>(() => Bar.Equal(new[] { 1 }, new[] { 2 }));
    Bar.NotEqual(1, 2);
    Assert.Throws<Exception>(() => Bar.NotEqual(1, 1));
    Bar.ExpectException(() => throw new InvalidOperationException());
    Assert.Throws<Exception>(() => Bar.ExpectException(() => { }));
  }
}
