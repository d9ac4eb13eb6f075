/*
 * An in-memory store of departments, companies and employees, each held in a dictionary keyed by
 * id with its own counter for the next id. Secondary dictionaries enforce a unique department
 * title and a unique department-and-name pair per employee. Both are checked by filling a shared
 * probe record and looking it up before anything changes. References from companies and employees
 * to a department are counted in its _refCount. Deletion runs three passes over a set: collect the
 * record and any marketing department it cascades to while checking counts, then EnsureCanDelete,
 * then DoDelete; Main exercises these rules with small assertion helpers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
class Bar
{
	/// <summary>
	/// An insert with id 0 takes this value, and any explicit id at or above it moves it to id + 1.
	/// Example: inserting id 5 sets it to 6, so the next id-0 insert gets 6. It never goes down, so
	/// an automatic id never repeats an id still in the dictionary.
	/// </summary>
	private int _next_department = 1;
	/// <summary>
	/// Membership here decides whether a department exists for Get, Set and Delete. Callers only
	/// need to pass a record with the right Id.
	/// </summary>
	private readonly Dictionary<int, Department> _department_pk = new Dictionary<int, Department>();
	private int _next_company = 1;
	private readonly Dictionary<int, Company> _company_pk = new Dictionary<int, Company>();
	private int _next_employee = 1;
	private readonly Dictionary<int, Employee> _employee_pk = new Dictionary<int, Employee>();
	/// <summary>
	/// Each department maps to itself, but the comparer looks only at _title, so a probe with the
	/// same title finds the stored record. A null title is a valid key, so at most one department
	/// can have a null title.
	/// </summary>
	private readonly Dictionary<Department, Department> _department_Title = new Dictionary<Department, Department>(new Department_Title_Comparer());
	/// <summary>
	/// The comparer matches by department id and name, so employees with a null department still
	/// clash when their names are equal.
	/// </summary>
	private readonly Dictionary<Employee, Employee> _employee_Department_Name = new Dictionary<Employee, Employee>(new Employee_Department_Name_Comparer());
	/// <summary>
	/// The probe and _employee_Key are never stored. Every lookup first overwrites all fields its
	/// comparer reads, so values left from an earlier call do not matter.
	/// </summary>
	private readonly Department _department_Key = new Department(0);
	private readonly Employee _employee_Key = new Employee(0);
	public interface IBaseRecord
	{
		int Id{get;}
	}
	public interface IDepartment : IBaseRecord
	{
		string Title{get;}
	}
	public interface ICompany : IBaseRecord
	{
		IDepartment Marketing{get;}
	}
	public interface IEmployee : IBaseRecord
	{
		string Name{get;}
		IDepartment Department{get;}
	}
	private interface IDelRecord
	{
		void PreDeleteOuter(HashSet<IDelRecord> deletionList, bool master);
		void EnsureCanDelete(HashSet<IDelRecord> deletionList);
		void DoDelete(Bar db, HashSet<IDelRecord> deletionList);
	}
	/// <summary>
	/// The counter is advanced before the title check, so a rejected insert still uses up an id.
	/// Example: with the counter at 3, inserting a duplicate title throws and leaves the counter at
	/// 4.
	/// </summary>
	public IDepartment InsertDepartment(int id, string title)
	{
		if (id == 0)
		{
			id = _next_department;
		}
		else if (_department_pk.ContainsKey(id))
		{
			var type = _department_pk[id].GetType().Name;
			throw new ArgumentException(string.Format("'{0}' with id '{1}' already exists.", type, id));
		}
		if (id >= _next_department)
		{
			_next_department = id + 1;
		}
		_department_Key._title = title;
		if (_department_Title.ContainsKey(_department_Key))
		{
			throw new ArgumentException("Fields 'Title' are not unique for 'Department'.");
		}
		var record = new Department(id);
		record._title = title;
		// Both indexes are written only after every check has passed, so a failed insert leaves
		// them untouched.
		_department_pk[id] = record;
		_department_Title[record] = record;
		return record;
	}
	public IDepartment GetDepartment(int id)
	{
		Department record;
		if (!_department_pk.TryGetValue(id, out record))
		{
			return null;
		}
		return record;
	}
	public int DepartmentCount()
	{
		return _department_pk.Count;
	}
	/// <summary>
	/// Lazily walks the id dictionary, so inserting or deleting a department while enumerating
	/// makes the dictionary enumerator throw.
	/// </summary>
	public IEnumerable<IDepartment> EachDepartment()
	{
		foreach (var record in _department_pk)
		{
			yield return record.Value;
		}
	}
	/// <summary>
	/// A null record is ignored, and any record with a matching Id is accepted. Passing master
	/// false means any reference blocks the delete. All throwing checks run before DoDelete, so a
	/// refused delete changes nothing.
	/// </summary>
	public void DeleteDepartment(IDepartment record)
	{
		if (record == null) { return; }
		Department typed_record;
		var deletion_list = new HashSet<IDelRecord>();
		if (!_department_pk.TryGetValue(record.Id, out typed_record))
		{
			throw new ArgumentException(string.Format("'Department' with id '{0}' does not exist.", record.Id));
		}
		typed_record.PreDeleteOuter(deletion_list, false);
		foreach (var x in deletion_list)
		{
			x.EnsureCanDelete(deletion_list);
		}
		foreach (var x in deletion_list)
		{
			x.DoDelete(this, deletion_list);
		}
	}
	public IDepartment FindDepartmentByTitle(string title)
	{
		_department_Key._title = title;
		Department record;
		if (_department_Title.TryGetValue(_department_Key, out record))
		{
			return record;
		}
		return null;
	}
	/// <summary>
	/// Returning early on an unchanged title keeps the record from clashing with itself in the
	/// uniqueness check. The old entry is removed while _title still holds the old value, because
	/// the hash comes from the title. Removing after the assignment would search the wrong bucket.
	/// </summary>
	public void SetDepartmentTitle(IDepartment record, string newValue)
	{
		Department typed_record;
		if (!_department_pk.TryGetValue(record.Id, out typed_record))
		{
			throw new ArgumentException(string.Format("'Department' with id '{0}' does not exist.", record.Id));
		}
		if (object.Equals(typed_record._title, newValue))
		{
			return;
		}
		_department_Key._title = newValue;
		if (_department_Title.ContainsKey(_department_Key))
		{
			throw new ArgumentException("Fields 'Title' are not unique for 'Department'.");
		}
		_department_Title.Remove(typed_record);
		typed_record._title = newValue;
		_department_Title[typed_record] = typed_record;
	}
	public ICompany InsertCompany(int id)
	{
		if (id == 0)
		{
			id = _next_company;
		}
		else if (_company_pk.ContainsKey(id))
		{
			var type = _company_pk[id].GetType().Name;
			throw new ArgumentException(string.Format("'{0}' with id '{1}' already exists.", type, id));
		}
		if (id >= _next_company)
		{
			_next_company = id + 1;
		}
		// New companies start with no marketing department and are not indexed anywhere else.
		return _company_pk[id] = new Company(id);
	}
	public ICompany GetCompany(int id)
	{
		Company record;
		if (!_company_pk.TryGetValue(id, out record))
		{
			return null;
		}
		return record;
	}
	public int CompanyCount()
	{
		return _company_pk.Count;
	}
	public IEnumerable<ICompany> EachCompany()
	{
		foreach (var record in _company_pk)
		{
			yield return record.Value;
		}
	}
	public void DeleteCompany(ICompany record)
	{
		if (record == null) { return; }
		Company typed_record;
		var deletion_list = new HashSet<IDelRecord>();
		if (!_company_pk.TryGetValue(record.Id, out typed_record))
		{
			throw new ArgumentException(string.Format("'Company' with id '{0}' does not exist.", record.Id));
		}
		typed_record.PreDeleteOuter(deletion_list, false);
		foreach (var x in deletion_list)
		{
			x.EnsureCanDelete(deletion_list);
		}
		foreach (var x in deletion_list)
		{
			x.DoDelete(this, deletion_list);
		}
	}
	/// <summary>
	/// Department does not override Equals, so the early return happens only when the same instance
	/// is passed again. The stored instance found by id is kept, not the passed object. The old
	/// target loses one reference and the new target gains one. Example: setting yellow_m on a
	/// company raises its count from 0 to 1.
	/// </summary>
	public void SetCompanyMarketing(ICompany record, IDepartment newValue)
	{
		Company typed_record;
		if (!_company_pk.TryGetValue(record.Id, out typed_record))
		{
			throw new ArgumentException(string.Format("'Company' with id '{0}' does not exist.", record.Id));
		}
		if (object.Equals(typed_record._marketing, newValue))
		{
			return;
		}
		Department typed_newValue;
		if (newValue == null)
		{
			typed_newValue = null;
		}
		else
		{
			if (!_department_pk.TryGetValue(newValue.Id, out typed_newValue))
			{
				throw new ArgumentException(string.Format("'Department' with id '{0}' does not exist.", newValue.Id));
			}
		}
		if (typed_record._marketing != null)
		{
			typed_record._marketing._refCount -= 1;
		}
		typed_record._marketing = typed_newValue;
		if (typed_record._marketing != null)
		{
			typed_record._marketing._refCount += 1;
		}
	}
	public IEmployee InsertEmployee(int id, string name, IDepartment department)
	{
		if (id == 0)
		{
			id = _next_employee;
		}
		else if (_employee_pk.ContainsKey(id))
		{
			var type = _employee_pk[id].GetType().Name;
			throw new ArgumentException(string.Format("'{0}' with id '{1}' already exists.", type, id));
		}
		if (id >= _next_employee)
		{
			_next_employee = id + 1;
		}
		// The cast runs before the department is looked up. An IDepartment that is not a
		// Department, such as FakeDepartment, throws InvalidCastException here.
		_employee_Key._department = (Department)department;
		_employee_Key._name = name;
		if (_employee_Department_Name.ContainsKey(_employee_Key))
		{
			throw new ArgumentException("Fields 'Department Name' are not unique for 'Employee'.");
		}
		Department typed_department;
		if (department == null)
		{
			typed_department = null;
		}
		else
		{
			if (!_department_pk.TryGetValue(department.Id, out typed_department))
			{
				throw new ArgumentException(string.Format("'Department' with id '{0}' does not exist.", department.Id));
			}
		}
		var record = new Employee(id);
		record._name = name;
		record._department = typed_department;
		_employee_pk[id] = record;
		_employee_Department_Name[record] = record;
		// Counted only after the record is in both indexes, so the count matches stored employees.
		if (record._department != null) { record._department._refCount += 1; }
		return record;
	}
	public IEmployee GetEmployee(int id)
	{
		Employee record;
		if (!_employee_pk.TryGetValue(id, out record))
		{
			return null;
		}
		return record;
	}
	public int EmployeeCount()
	{
		return _employee_pk.Count;
	}
	public IEnumerable<IEmployee> EachEmployee()
	{
		foreach (var record in _employee_pk)
		{
			yield return record.Value;
		}
	}
	public void DeleteEmployee(IEmployee record)
	{
		if (record == null) { return; }
		Employee typed_record;
		var deletion_list = new HashSet<IDelRecord>();
		if (!_employee_pk.TryGetValue(record.Id, out typed_record))
		{
			throw new ArgumentException(string.Format("'Employee' with id '{0}' does not exist.", record.Id));
		}
		typed_record.PreDeleteOuter(deletion_list, false);
		foreach (var x in deletion_list)
		{
			x.EnsureCanDelete(deletion_list);
		}
		foreach (var x in deletion_list)
		{
			x.DoDelete(this, deletion_list);
		}
	}
	/// <summary>
	/// A null department is a valid key and finds employees that have no department.
	/// </summary>
	public IEmployee FindEmployeeByDepartmentName(IDepartment department, string name)
	{
		_employee_Key._department = (Department)department;
		_employee_Key._name = name;
		Employee record;
		if (_employee_Department_Name.TryGetValue(_employee_Key, out record))
		{
			return record;
		}
		return null;
	}
	public void SetEmployeeName(IEmployee record, string newValue)
	{
		Employee typed_record;
		if (!_employee_pk.TryGetValue(record.Id, out typed_record))
		{
			throw new ArgumentException(string.Format("'Employee' with id '{0}' does not exist.", record.Id));
		}
		if (object.Equals(typed_record._name, newValue))
		{
			return;
		}
		// The probe pairs the current department with the new name, because only the name changes.
		_employee_Key._department = typed_record._department;
		_employee_Key._name = newValue;
		if (_employee_Department_Name.ContainsKey(_employee_Key))
		{
			throw new ArgumentException("Fields 'Department Name' are not unique for 'Employee'.");
		}
		_employee_Department_Name.Remove(typed_record);
		typed_record._name = newValue;
		_employee_Department_Name[typed_record] = typed_record;
	}
	public void SetEmployeeDepartment(IEmployee record, IDepartment newValue)
	{
		Employee typed_record;
		if (!_employee_pk.TryGetValue(record.Id, out typed_record))
		{
			throw new ArgumentException(string.Format("'Employee' with id '{0}' does not exist.", record.Id));
		}
		if (object.Equals(typed_record._department, newValue))
		{
			return;
		}
		_employee_Key._department = (Department)newValue;
		_employee_Key._name = typed_record._name;
		if (_employee_Department_Name.ContainsKey(_employee_Key))
		{
			throw new ArgumentException("Fields 'Department Name' are not unique for 'Employee'.");
		}
		Department typed_newValue;
		if (newValue == null)
		{
			typed_newValue = null;
		}
		else
		{
			if (!_department_pk.TryGetValue(newValue.Id, out typed_newValue))
			{
				throw new ArgumentException(string.Format("'Department' with id '{0}' does not exist.", newValue.Id));
			}
		}
		// The old entry is removed while _department still has its old value, because the comparer
		// hashes the department id. The counts move from the old department to the new one.
		if (typed_record._department != null) { typed_record._department._refCount -= 1; }
		_employee_Department_Name.Remove(typed_record);
		typed_record._department = typed_newValue;
		_employee_Department_Name[typed_record] = typed_record;
		if (typed_record._department != null) { typed_record._department._refCount += 1; }
	}
	class Department_Title_Comparer : IEqualityComparer<Department>
	{
		public bool Equals(Department x, Department y)
		{
			if (!object.Equals(x._title, y._title)) { return false; }
			return true;
		}
		public int GetHashCode(Department obj)
		{
			return obj._title == null ? 0 : obj._title.GetHashCode();
		}
	}
	/// <summary>
	/// Departments are compared by _id rather than by reference. Two nulls match, but null never
	/// matches a department.
	/// </summary>
	class Employee_Department_Name_Comparer : IEqualityComparer<Employee>
	{
		public bool Equals(Employee x, Employee y)
		{
			if (x._department != null && y._department != null)
			{
				if (x._department._id != y._department._id) { return false; }
			}
			else if (!object.ReferenceEquals(x._department, y._department)) { return false; }
			if (!object.Equals(x._name, y._name)) { return false; }
			return true;
		}
		public int GetHashCode(Employee obj)
		{
			// Example: department id 2 with a null name gives 2 * 397 ^ 0 = 794.
			var hash = obj._department == null ? 0 : obj._department._id.GetHashCode();
			hash = (hash * 397)^(obj._name == null ? 0 : obj._name.GetHashCode());
			return hash;
		}
	}
	/// <summary>
	/// _refCount holds the number of companies naming this department as marketing plus the
	/// employees assigned to it.
	/// </summary>
	class Department : IDepartment, IDelRecord
	{
		public readonly int _id;
		public int _refCount = 0;
		public string _title;
		public int Id{get{return _id;}}
		public Department(int id)
		{
			_id = id;
		}
		public string Title{get{return _title;}}
		public virtual void EnsureCanDelete(HashSet<IDelRecord> deletionList)
		{
		}
		/// <summary>
		/// Removes the department from both indexes. Its own count no longer matters once it is
		/// gone.
		/// </summary>
		public virtual void DoDelete(Bar db, HashSet<IDelRecord> deletionList)
		{
			db._department_Title.Remove(this);
			db._department_pk.Remove(_id);
		}
		/// <summary>
		/// Returning when already listed stops the same record from being visited twice. A
		/// company's master call already accounts for one reference, so only more than one blocks.
		/// A direct delete tolerates none. Example: grey_m held by grey, employee_1 and employee_2
		/// has count 3 &gt; 1 and refuses.
		/// </summary>
		public virtual void PreDeleteOuter(HashSet<IDelRecord> deletionList, bool master)
		{
			if (deletionList.Contains(this)) { return; }
			deletionList.Add(this);
			if ((master && (_refCount > 1)) || (!master && (_refCount > 0)))
			{
				var type = GetType().Name;
				throw new ArgumentException(string.Format("'{0}' with id '{1}' is referenced by other record.", type, _id));
			}
			PreDeleteInner(deletionList);
		}
		public virtual void PreDeleteInner(HashSet<IDelRecord> deletionList)
		{
		}
	}
	class Company : ICompany, IDelRecord
	{
		public readonly int _id;
		public Department _marketing;
		public int Id{get{return _id;}}
		public Company(int id)
		{
			_id = id;
		}
		public IDepartment Marketing{get{return _marketing;}}
		public virtual void EnsureCanDelete(HashSet<IDelRecord> deletionList)
		{
		}
		/// <summary>
		/// A marketing department that is also being deleted is not decremented, so the result does
		/// not depend on the set's enumeration order.
		/// </summary>
		public virtual void DoDelete(Bar db, HashSet<IDelRecord> deletionList)
		{
			if (_marketing != null && !deletionList.Contains(_marketing)) { _marketing._refCount -= 1; }
			db._company_pk.Remove(_id);
		}
		public virtual void PreDeleteOuter(HashSet<IDelRecord> deletionList, bool master)
		{
			if (deletionList.Contains(this)) { return; }
			deletionList.Add(this);
			PreDeleteInner(deletionList);
		}
		/// <summary>
		/// Deleting a company cascades to its marketing department through a master call.
		/// </summary>
		public virtual void PreDeleteInner(HashSet<IDelRecord> deletionList)
		{
			if (Marketing != null) { _marketing.PreDeleteOuter(deletionList, true); }
		}
	}
	class Employee : IEmployee, IDelRecord
	{
		public readonly int _id;
		public string _name;
		public Department _department;
		public int Id{get{return _id;}}
		public Employee(int id)
		{
			_id = id;
		}
		public string Name{get{return _name;}}
		public IDepartment Department{get{return _department;}}
		public virtual void EnsureCanDelete(HashSet<IDelRecord> deletionList)
		{
		}
		/// <summary>
		/// Like Company.DoDelete, it leaves the count alone when the department is deleted in the
		/// same pass.
		/// </summary>
		public virtual void DoDelete(Bar db, HashSet<IDelRecord> deletionList)
		{
			if (_department != null && !deletionList.Contains(_department)) { _department._refCount -= 1; }
			db._employee_Department_Name.Remove(this);
			db._employee_pk.Remove(_id);
		}
		public virtual void PreDeleteOuter(HashSet<IDelRecord> deletionList, bool master)
		{
			if (deletionList.Contains(this)) { return; }
			deletionList.Add(this);
			PreDeleteInner(deletionList);
		}
		public virtual void PreDeleteInner(HashSet<IDelRecord> deletionList)
		{
		}
	}
	public delegate void AnyCode();
	/// <summary>
	/// Falls back to comparing element by element, recursing into nested sequences. Strings are
	/// IEnumerable too, so "ab" against "abc" fails with "Collections have different sizes" rather
	/// than "Objects are not equal."
	/// </summary>
	public static void Equal(object expected, object actual)
	{
		if (object.Equals(expected, actual)) { return; }
		if (expected is System.Collections.IEnumerable)
		{
			if (actual is System.Collections.IEnumerable)
			{
				var list1 = ((System.Collections.IEnumerable)expected).Cast<object>().ToList();
				var list2 = ((System.Collections.IEnumerable)actual).Cast<object>().ToList();
				if (list1.Count == list2.Count)
				{
					for (var i = 0; i < list1.Count; i++)
					{
						Equal(list1[i], list2[i]);
					}
				}
				else
				{
					throw new Exception("Collections have different sizes");
				}
			}
			else
			{
				throw new Exception("Both should be IEnumerable");
			}
		}
		else
		{
			if (actual is System.Collections.IEnumerable) { throw new Exception("Both should be IEnumerable"); }
			throw new Exception("Objects are not equal.");
		}
	}
	public static void NotEqual(object left, object right)
	{
		if (object.Equals(left, right)) { throw new Exception("Objects are equal."); }
	}
	public static void ExpectException(AnyCode code)
	{
		bool thrown = false;
		// Any exception type counts, including InvalidCastException or NullReferenceException.
		try { code(); } catch { thrown = true; }
		if (thrown) { return; }
		throw new Exception("Exception expected but not thrown.");
	}
	public static void Main()
	{
		var db = new Bar();
		var yellow = db.InsertCompany(0);
		var grey = db.InsertCompany(0);
		var yellow_m = db.InsertDepartment(0, "Yellow marketing");
		var grey_m = db.InsertDepartment(0, "Grey marketing");
		var employee_1 = db.InsertEmployee(0, "Mark", grey_m);
		var employee_2 = db.InsertEmployee(0, "John", null);
		// Rejected because (grey_m, "Mark") is already taken. The counter still advances from 3 to
		// 4.
		ExpectException(delegate{db.InsertEmployee(0, "Mark", grey_m);});
		var fake = new FakeDepartment
		{
			Id = 1000,
			Title = "Fake"
		};
		// Fails at the cast in InsertEmployee, because fake is not a Department.
		ExpectException(delegate{db.InsertEmployee(0, "Jack", fake);});
		db.SetCompanyMarketing(yellow, yellow_m);
		db.SetCompanyMarketing(grey, grey_m);
		db.SetEmployeeDepartment(employee_2, grey_m);
		Equal(yellow_m, db.GetDepartment(yellow_m.Id));
		// yellow_m is held by yellow (count 1), and a direct delete allows no references.
		ExpectException(delegate{db.DeleteDepartment(yellow_m);});
		// Deleting the company cascades to yellow_m, whose count of 1 passes the master check.
		db.DeleteCompany(yellow);
		Equal(null, db.GetDepartment(yellow_m.Id));
		Equal(null, db.GetCompany(yellow.Id));
		// grey_m has count 3 from grey, employee_1 and employee_2, so it is refused.
		ExpectException(delegate{db.DeleteCompany(grey);});
		db.SetEmployeeDepartment(employee_1, null);
		db.DeleteEmployee(employee_2);
		// After the two references are dropped, grey_m's count is 1 and the cascade succeeds.
		db.DeleteCompany(grey);
		Equal(null, db.GetCompany(grey.Id));
		Equal(null, db.GetDepartment(grey_m.Id));
	}
	/// <summary>
	/// An IDepartment with settable fields that is never stored, used to show that the store
	/// rejects foreign department objects.
	/// </summary>
	private class FakeDepartment : IDepartment
	{
		private int _id;
		private string _title;
		public int Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
			}
		}
	}
}
