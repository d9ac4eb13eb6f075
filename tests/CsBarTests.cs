/*
 * Tests the Bar class reached through the cs alias as an in-memory store of departments, companies
 * and employees. Each test builds its own Bar. The alias keeps this Bar apart from the Bar type in
 * the run-aliased assembly.
 */
extern alias cs;
using System;
using System.Collections.Generic;
using Xunit;
using Bar = cs::Bar;

public class CsBarTests
{
	[Fact]
	public void MainRunsToItsEnd()
	{
		Bar.Main();
	}

	[Fact]
	public void Departments()
	{
		var db = new Bar();
		var sales = db.InsertDepartment(0, "Sales");
		var hr = db.InsertDepartment(5, "HR");
		var it = db.InsertDepartment(0, "IT");
		// Id 0 asks for an automatic id: Sales gets 1, HR keeps its explicit 5, and IT gets 6, one
		// past the highest id used so far.
		Assert.Equal(new[] { 1, 5, 6 }, new[] { sales.Id, hr.Id, it.Id });
		Assert.Same(hr, db.GetDepartment(5));
		Assert.Equal(3, db.DepartmentCount());
		Assert.Equal(new[] { sales, hr, it }, db.EachDepartment());
		Assert.Same(it, db.FindDepartmentByTitle("IT"));
		db.SetDepartmentTitle(it, "Tech");
		Assert.Null(db.FindDepartmentByTitle("IT"));
		Assert.Same(it, db.FindDepartmentByTitle("Tech"));
		// A reused id, a repeated title on insert and a rename to a taken title must each throw,
		// and the refused rename leaves the title Tech in place.
		Assert.Throws<ArgumentException>(() => db.InsertDepartment(5, "Legal"));
		Assert.Throws<ArgumentException>(() => db.InsertDepartment(0, "Sales"));
		Assert.Throws<ArgumentException>(() => db.SetDepartmentTitle(it, "Sales"));
		Assert.Equal("Tech", it.Title);
		db.InsertEmployee(0, "Mark", sales);
		// A department that still has an employee cannot be deleted, and the refused call leaves
		// it stored; deleting null is expected to do nothing.
		Assert.Throws<ArgumentException>(() => db.DeleteDepartment(sales));
		Assert.Same(sales, db.GetDepartment(sales.Id));
		db.DeleteDepartment(null);
		db.DeleteDepartment(hr);
		Assert.Equal(new[] { sales, it }, db.EachDepartment());
	}

	[Fact]
	public void CompaniesTakeTheirMarketingAlong()
	{
		var db = new Bar();
		var acme = db.InsertCompany(0);
		var other = db.InsertCompany(0);
		var ads = db.InsertDepartment(0, "Ads");
		var promo = db.InsertDepartment(0, "Promo");
		Assert.Same(other, db.GetCompany(2));
		Assert.Equal(2, db.CompanyCount());
		Assert.Equal(new[] { acme, other }, db.EachCompany());
		db.SetCompanyMarketing(acme, ads);
		Assert.Same(ads, acme.Marketing);
		// Deleting a company also removes the department set as its marketing.
		db.DeleteCompany(acme);
		Assert.Null(db.GetCompany(acme.Id));
		Assert.Null(db.GetDepartment(ads.Id));
		Assert.Throws<ArgumentException>(() => db.SetCompanyMarketing(other, ads));
		Assert.Null(other.Marketing);
		db.SetCompanyMarketing(other, promo);
		db.InsertEmployee(0, "Mark", promo);
		// Promo has an employee, so deleting other, which would take promo along, is refused and
		// both stay stored.
		Assert.Throws<ArgumentException>(() => db.DeleteCompany(other));
		Assert.Same(other, db.GetCompany(other.Id));
		Assert.Same(promo, db.GetDepartment(promo.Id));
	}

	[Fact]
	public void Employees()
	{
		// Employees must be unique on the pair of department and name, where a null department
		// counts as a value that can be searched for.
		const string notUnique = "Fields 'Department Name' are not unique for 'Employee'.";
		var db = new Bar();
		var sales = db.InsertDepartment(0, "Sales");
		var it = db.InsertDepartment(0, "IT");
		var mark = db.InsertEmployee(0, "Mark", sales);
		var john = db.InsertEmployee(0, "John", null);
		Assert.Same(mark, db.GetEmployee(mark.Id));
		Assert.Equal(2, db.EmployeeCount());
		Assert.Equal(new[] { mark, john }, db.EachEmployee());
		Assert.Same(john, db.FindEmployeeByDepartmentName(null, "John"));
		Assert.Equal(notUnique, Assert.Throws<ArgumentException>(() => db.InsertEmployee(0, "Mark", sales)).Message);
		db.SetEmployeeDepartment(john, sales);
		Assert.Same(john, db.FindEmployeeByDepartmentName(sales, "John"));
		Assert.Equal(notUnique, Assert.Throws<ArgumentException>(() => db.SetEmployeeName(john, "Mark")).Message);
		db.SetEmployeeName(mark, "Marc");
		Assert.Null(db.FindEmployeeByDepartmentName(sales, "Mark"));
		Assert.Same(mark, db.FindEmployeeByDepartmentName(sales, "Marc"));
		// Two employees named Marc may coexist in different departments, so moving the second one
		// into sales is what makes the pairs collide.
		var marc = db.InsertEmployee(0, "Marc", it);
		Assert.Equal(notUnique, Assert.Throws<ArgumentException>(() => db.SetEmployeeDepartment(marc, sales)).Message);
		Assert.Same(it, marc.Department);
		db.DeleteEmployee(marc);
		Assert.Null(db.GetEmployee(marc.Id));
		db.DeleteDepartment(it);
		Assert.Throws<ArgumentException>(() => db.InsertEmployee(0, "Jack", it));
	}

	[Fact]
	public void Assertions()
	{
		Bar.Equal(new[] { 1, 2 }, new List<int> { 1, 2 });
		// Bar.Equal compares two sequences of any collection type and reports a length mismatch
		// with this message; ExpectException fails when the action returns without throwing.
		Assert.Equal("Collections have different sizes", Assert.Throws<Exception>(() => Bar.Equal(new[] { 1 }, new[] { 1, 2 })).Message);
		Assert.Throws<Exception>(() => Bar.Equal(new[] { 1 }, new[] { 2 }));
		Bar.NotEqual(1, 2);
		Assert.Throws<Exception>(() => Bar.NotEqual(1, 1));
		Bar.ExpectException(() => throw new InvalidOperationException());
		Assert.Throws<Exception>(() => Bar.ExpectException(() => { }));
	}
}
