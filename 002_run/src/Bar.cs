/*
 * An in-memory store of employees and departments that keeps, for each kind, a primary dictionary
 * by integer id and a unique secondary index (employee department plus name, department title).
 * Insert and Set methods first probe the secondary index through a shared scratch key object, and
 * only then update the dictionaries and each department's employee list. Deletes run in three
 * phases over one shared set: PreDeleteOuter collects the records, EnsureCanDelete lets each
 * refuse, and DoDelete removes each from every index. Main drives a scenario checked with the
 * static Equal and ExpectException helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

internal class Bar
{
  // Public

  public Bar() { }

  /// <summary>
  /// An id of 0 takes the next counter value; an explicit id raises the counter past it. For
  /// example, inserting id 10 while the counter is 1 sets it to 11, so a later insert with id 0
  /// gets 11.
  /// </summary>
  public IEmployee InsertEmployee(int id, string name, IDepartment department)
  {
    if (id == 0)
    {
      id = _next_employee;
    }
    else if (_employee_pk.ContainsKey(id))
    {
      string type_name = _employee_pk[id].GetType().Name;
      throw new ArgumentException(string.Format("'{0}' with id '{1}' already exists.", type_name, id));
    }

    if (id >= _next_employee)
    {
      _next_employee = id + 1;
    }

    // The probe key is filled before the department is resolved; the comparer reads only the
    // department's id, so any object with the right id finds the same entry.
    _employee_Key._department = (Department)department;
    _employee_Key._name = name;
    if (_employee_Department_Name.ContainsKey(_employee_Key))
    {
      throw new ArgumentException("Fields 'Department Name' are not unique for 'Employee'.");
    }

    Department typed_department;
    // A null department is allowed; otherwise the caller's object is swapped for the stored
    // instance with the same id, so the employee links to the record the store owns.
    if (department == null)
    {
      typed_department = null;
    }
    else if (!_department_pk.TryGetValue(department.Id, out typed_department))
    {
      throw new ArgumentException(string.Format("'Department' with id '{0}' does not exist.", department.Id));
    }

    Employee result = new Employee(id);
    result._name = name;
    result._department = typed_department;

    // The indexes and list are touched only after every check passes, although the id counter has
    // already been advanced above.
    _employee_pk[id] = result;
    _employee_Department_Name[result] = result;

    if (result._department != null)
    {
      result._department._employees.Add(result);
    }

    return result;
  }

  public IEmployee GetEmployee(int id)
  {
    Employee result;
    if (!_employee_pk.TryGetValue(id, out result))
    {
      return null;
    }
    return result;
  }

  public int EmployeeCount()
  {
    return _employee_pk.Count;
  }

  public IEnumerable<IEmployee> EachEmployee()
  {
    foreach (KeyValuePair<int, Employee> record in _employee_pk)
    {
      yield return record.Value;
    }
  }

  public void DeleteEmployee(IEmployee record)
  {
    if (record == null)
    {
      return;
    }

    Employee typed_record;
    HashSet<IDelRecord> delList = new HashSet<IDelRecord>();
    // Lookup is by Id, so a record object that is no longer stored is reported as missing.
    if (!_employee_pk.TryGetValue(record.Id, out typed_record))
    {
      throw new ArgumentException(string.Format("'Employee' with id '{0}' does not exist.", record.Id));
    }

    // The record seeds the deletion set; the employee's PreDeleteInner adds nothing, so only this
    // employee ends up in it.
    typed_record.PreDeleteOuter(delList, false);

    // Every record is checked before any is removed, so a refusal leaves all indexes unchanged.
    foreach (IDelRecord rec in delList)
    {
      rec.EnsureCanDelete(delList);
    }

    foreach (IDelRecord rec in delList)
    {
      rec.DoDelete(this, delList);
    }
  }

  /// <summary>
  /// The department is matched by id, and a null department finds employees that have no
  /// department.
  /// </summary>
  public IEmployee FindEmployeeByDepartmentName(IDepartment department, string name)
  {
    _employee_Key._department = (Department)department;
    _employee_Key._name = name;
    Employee result;
    if (_employee_Department_Name.TryGetValue(_employee_Key, out result))
    {
      return result;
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
    // An unchanged value returns here; otherwise the uniqueness probe below would find the
    // record's own entry and throw.
    if (Object.Equals(typed_record._name, newValue))
    {
      return;
    }
    _employee_Key._department = typed_record._department;
    _employee_Key._name = newValue;
    if (_employee_Department_Name.ContainsKey(_employee_Key))
    {
      throw new ArgumentException("Fields 'Department Name' are not unique for 'Employee'.");
    }

    // The entry is removed before the name changes because the comparer hashes on the name;
    // changing it first would leave the entry stored under a stale hash.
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
    // Object.Equals compares the department objects by reference here, since Department does not
    // override Equals.
    if (Object.Equals(typed_record._department, newValue))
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
    else if (!_department_pk.TryGetValue(newValue.Id, out typed_newValue))
    {
      throw new ArgumentException(string.Format("'Department' with id '{0}' does not exist.", newValue.Id));
    }
    // The employee leaves the old department's list and the index entry is re-keyed under the new
    // department before joining the new list, keeping the three structures consistent.
    if (typed_record._department != null)
    {
      typed_record._department._employees.Remove(typed_record);
    }

    _employee_Department_Name.Remove(typed_record);
    typed_record._department = typed_newValue;
    _employee_Department_Name[typed_record] = typed_record;
    if (typed_record._department != null)
    {
      typed_record._department._employees.Add(typed_record);
    }
  }

  /// <summary>
  /// Same numbering as employees, on a separate counter: Main's two inserts with id 0 get ids 1 and
  /// 2.
  /// </summary>
  public IDepartment InsertDepartment(int id, string title)
  {
    if (id == 0)
    {
      id = _next_department;
    }
    else if (_department_pk.ContainsKey(id))
    {
      string type_name = _department_pk[id].GetType().Name;
      throw new ArgumentException(string.Format("'{0}' with id '{1}' already exists.", type_name, id));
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

    Department result = new Department(id);
    result._title = title;

    _department_pk[id] = result;
    _department_Title[result] = result;

    return result;
  }

  public IDepartment GetDepartment(int id)
  {
    Department result;
    if (!_department_pk.TryGetValue(id, out result))
    {
      return null;
    }
    return result;
  }

  public int DepartmentCount()
  {
    return _department_pk.Count;
  }

  public IEnumerable<IDepartment> EachDepartment()
  {
    foreach (KeyValuePair<int, Department> record in _department_pk)
    {
      yield return record.Value;
    }
  }

  public void DeleteDepartment(IDepartment record)
  {
    if (record == null)
    {
      return;
    }

    Department typed_record;
    HashSet<IDelRecord> delList = new HashSet<IDelRecord>();
    if (!_department_pk.TryGetValue(record.Id, out typed_record))
    {
      throw new ArgumentException(string.Format("'Department' with id '{0}' does not exist.", record.Id));
    }

    // A department adds only itself to the set, so EnsureCanDelete refuses whenever it still lists
    // any employee.
    typed_record.PreDeleteOuter(delList, false);

    foreach (IDelRecord rec in delList)
    {
      rec.EnsureCanDelete(delList);
    }

    foreach (IDelRecord rec in delList)
    {
      rec.DoDelete(this, delList);
    }
  }

  public IDepartment FindDepartmentByTitle(string title)
  {
    _department_Key._title = title;
    Department result;
    if (_department_Title.TryGetValue(_department_Key, out result))
    {
      return result;
    }
    return null;
  }

  public void SetDepartmentTitle(IDepartment record, string newValue)
  {
    Department typed_record;
    if (!_department_pk.TryGetValue(record.Id, out typed_record))
    {
      throw new ArgumentException(string.Format("'Department' with id '{0}' does not exist.", record.Id));
    }
    if (Object.Equals(typed_record._title, newValue))
    {
      return;
    }
    // Same early return and remove, change, re-add order as SetEmployeeName, because the index
    // hashes on the title.
    _department_Key._title = newValue;
    if (_department_Title.ContainsKey(_department_Key))
    {
      throw new ArgumentException("Fields 'Title' are not unique for 'Department'.");
    }

    _department_Title.Remove(typed_record);
    typed_record._title = newValue;
    _department_Title[typed_record] = typed_record;
  }

  /// <summary>
  /// Compares by Object.Equals, or else element by element, recursing, when both are enumerable.
  /// For example, int[]{10, 20} against a List&lt;int&gt; holding 10 and 20 fails the first test,
  /// has matching counts, and each boxed pair of ints is equal.
  /// </summary>
  public static void Equal(object expected, object actual)
  {
    if (Object.Equals(expected, actual))
    {
      return;
    }

    if (expected is System.Collections.IEnumerable)
    {
      if (actual is System.Collections.IEnumerable)
      {
        List<object> list0 = ((System.Collections.IEnumerable)expected).Cast<object>().ToList();
        List<object> list1 = ((System.Collections.IEnumerable)actual).Cast<object>().ToList();
        if (list0.Count == list1.Count)
        {
          for (int i = 0; i < list0.Count; i++)
          {
            Bar.Equal(list0[i], list1[i]);
          }
        }
        else
        {
          throw new System.Exception("Collections have different sizes");
        }
      }
      else
      {
        throw new System.Exception("Both should be IEnumerable");
      }
    }
    else if (actual is System.Collections.IEnumerable)
    {
      throw new System.Exception("Both should be IEnumerable");
    }
    else
    {
      throw new System.Exception("Objects are not equal.");
    }
  }

  public delegate void AnyCode();

  /// <summary>
  /// Any exception type counts; the caught exception is discarded.
  /// </summary>
  public static void ExpectException(AnyCode code)
  {
    bool exception_thrown = false;
    try
    {
      code();
    }
    catch
    {
      exception_thrown = true;
    }

    if (!exception_thrown)
    {
      throw new System.Exception("Exception expected but not thrown.");
    }
  }

  /// <summary>
  /// Employees 10 and 20 both end up in grey, then 10 moves to yellow, so each department holds one
  /// employee.
  /// </summary>
  public static void Main()
  {
    Bar db = new Bar();
    IDepartment yellow_m = db.InsertDepartment(0, "Yellow marketing");
    IDepartment grey_m = db.InsertDepartment(0, "Grey marketing");
    IEmployee mark = db.InsertEmployee(10, "Mark", grey_m);
    IEmployee john = db.InsertEmployee(20, "John", null);
    db.SetEmployeeDepartment(john, grey_m);
    List<int> grey_people = grey_m.Employees.Select(e => e.Id).ToList();
    List<int> yellow_people = yellow_m.Employees.Select(e => e.Id).ToList();
    grey_people.Sort();
    yellow_people.Sort();
    Equal(new int[]{10, 20}, grey_people);
    Equal(new int[]{}, yellow_people);
    db.SetEmployeeDepartment(mark, yellow_m);
    grey_people = grey_m.Employees.Select(e => e.Id).ToList();
    yellow_people = yellow_m.Employees.Select(e => e.Id).ToList();
    grey_people.Sort();
    yellow_people.Sort();
    Equal(new int[]{20}, grey_people);
    Equal(new int[]{10}, yellow_people);
    // Both deletions must fail because each department still lists one employee.
    ExpectException(delegate() {
      db.DeleteDepartment(grey_m);
    });
    ExpectException(delegate() {
      db.DeleteDepartment(yellow_m);
    });
    // Clearing mark's department and deleting john leaves both departments empty, so their
    // deletions then succeed.
    db.SetEmployeeDepartment(mark, null);
    db.DeleteDepartment(yellow_m);
    db.DeleteEmployee(john);
    db.DeleteDepartment(grey_m);
  }

  public static void NotEqual(object left, object right)
  {
    if (Object.Equals(left, right))
    {
      throw new System.Exception("Objects are equal.");
    }
  }

  // Private

  private int _next_employee = 1;
  /// <summary>
  /// Primary index for employees; Count and EachEmployee read it directly, and enumeration order
  /// follows the dictionary.
  /// </summary>
  private readonly Dictionary<int, Employee> _employee_pk = new Dictionary<int, Employee>();
  private int _next_department = 1;
  private readonly Dictionary<int, Department> _department_pk = new Dictionary<int, Department>();
  /// <summary>
  /// The secondary index maps each record to itself under the department-and-name comparer, so a
  /// probe object with the same fields retrieves the stored record.
  /// </summary>
  private readonly Dictionary<Employee, Employee> _employee_Department_Name = new Dictionary<Employee, Employee>(new Employee_Department_Name_Comparer());
  private readonly Dictionary<Department, Department> _department_Title = new Dictionary<Department, Department>(new Department_Title_Comparer());
  /// <summary>
  /// Scratch probe objects reused by every uniqueness check and Find call instead of building a new
  /// key each time; they are never stored in an index.
  /// </summary>
  private readonly Employee _employee_Key = new Employee(0);
  private readonly Department _department_Key = new Department(0);

  public interface IBaseRecord
  {
    int Id { get; }
  }

  /// <summary>
  /// The three deletion phases; every call in one delete shares one set, which records what is
  /// being deleted.
  /// </summary>
  private interface IDelRecord
  {
    void PreDeleteOuter(HashSet<IDelRecord> deletionList, bool master);
    void EnsureCanDelete(HashSet<IDelRecord> deletionList);
    void DoDelete(Bar db, HashSet<IDelRecord> deletionList);
  }

  private sealed class Employee_Department_Name_Comparer : IEqualityComparer<Employee>
  {
    public Employee_Department_Name_Comparer() { }

    /// <summary>
    /// Departments match by id when both are set; otherwise both must be null, since
    /// ReferenceEquals is true only for two nulls or the same instance.
    /// </summary>
    public bool Equals(Employee x, Employee y)
    {
      if (x._department != null && y._department != null)
      {
        if (x._department._id != y._department._id)
        {
          return false;
        }
      }
      else if (!ReferenceEquals(x._department, y._department))
      {
        return false;
      }


      if (!Object.Equals(x._name, y._name))
      {
        return false;
      }


      return true;
    }

    public int GetHashCode(Employee obj)
    {
      // A null department or null name adds 0. For example, department id 2 with a null name gives
      // (2 * 397) ^ 0 = 794.
      int hash = (obj._department == null ? 0 : obj._department._id.GetHashCode());
      hash = (hash * 397) ^ (obj._name == null ? 0 : obj._name.GetHashCode());

      return hash;
    }
  }

  private sealed class Department_Title_Comparer : IEqualityComparer<Department>
  {
    public Department_Title_Comparer() { }

    public bool Equals(Department x, Department y)
    {
      if (!Object.Equals(x._title, y._title))
      {
        return false;
      }


      return true;
    }

    public int GetHashCode(Department obj)
    {
      // Hash and Equals use only the title, so two departments with equal titles collide as the
      // uniqueness rule requires.
      return obj._title == null ? 0 : obj._title.GetHashCode();
    }
  }

  private class Employee : IEmployee, IDelRecord, IBaseRecord
  {
    public readonly int _id;
    public int Id { get { return this._id; } }
    public string _name;
    public Department _department;

    public Employee(int id)
    {
      _id = id;
    }

    public string Name { get { return this._name; } }
    public IDepartment Department { get { return this._department; } }

    public virtual void EnsureCanDelete(HashSet<IDelRecord> deletionList)
    {
    }

    public virtual void DoDelete(Bar db, HashSet<IDelRecord> deletionList)
    {
      // The list update is skipped when the department is itself in the deletion set.
      if (_department != null && !deletionList.Contains(_department))
      {
        _department._employees.Remove(this);
      }
      db._employee_Department_Name.Remove(this);
      db._employee_pk.Remove(_id);
    }

    public virtual void PreDeleteOuter(HashSet<IDelRecord> deletionList, bool master)
    {
      // The set guard stops a record from being added or expanded twice.
      if (deletionList.Contains(this))
      {
        return;
      }
      deletionList.Add(this);
      PreDeleteInner(deletionList);
    }

    /// <summary>
    /// Adds no dependent records, so deleting an employee cascades to nothing.
    /// </summary>
    public virtual void PreDeleteInner(HashSet<IDelRecord> deletionList)
    {
    }
  }

  public interface IEmployee : IBaseRecord
  {
    string Name { get; }
    IDepartment Department { get; }
  }

  private class Department : IDepartment, IDelRecord, IBaseRecord
  {
    public readonly int _id;
    public int Id { get { return this._id; } }
    public string _title;
    /// <summary>
    /// Kept in step by InsertEmployee, SetEmployeeDepartment and Employee.DoDelete; EnsureCanDelete
    /// reads it to refuse deletion.
    /// </summary>
    public readonly List<IEmployee> _employees = new List<IEmployee>();
    public ReadOnlyCollection<IEmployee> _employees_Wrapper;

    public Department(int id)
    {
      _id = id;
      // The wrapper is a live read-only view of the same list, so Employees reflects later adds
      // and removes without rebuilding it.
      _employees_Wrapper = _employees.AsReadOnly();
    }

    public string Title { get { return this._title; } }
    public ReadOnlyCollection<IEmployee> Employees { get { return this._employees_Wrapper; } }

    public virtual void EnsureCanDelete(HashSet<IDelRecord> deletionList)
    {
      // Each listed employee must itself be in the deletion set; since nothing cascades, any
      // remaining employee causes the throw.
      foreach (Employee rec in _employees)
      {
        if (!deletionList.Contains(rec))
        {
          throw new ArgumentException(string.Format("'Department' with id '{0}' is referenced by other record.", _id));
        }
      }
    }

    public virtual void DoDelete(Bar db, HashSet<IDelRecord> deletionList)
    {
      db._department_Title.Remove(this);
      db._department_pk.Remove(_id);
    }

    public virtual void PreDeleteOuter(HashSet<IDelRecord> deletionList, bool master)
    {
      if (deletionList.Contains(this))
      {
        return;
      }
      deletionList.Add(this);
      PreDeleteInner(deletionList);
    }

    public virtual void PreDeleteInner(HashSet<IDelRecord> deletionList)
    {
    }
  }

  public interface IDepartment : IBaseRecord
  {
    string Title { get; }
    ReadOnlyCollection<IEmployee> Employees { get; }
  }
}
