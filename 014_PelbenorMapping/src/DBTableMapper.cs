/*
 * Maps rows of a DataTable onto objects of type T, and writes objects back as INSERT, UPDATE or
 * DELETE statements. It works from a list of TableMapping entries, each pairing a column name with
 * a getter, a setter and a CLR type. The list is built by hand with the AddMapping overloads or by
 * reflection in AutoBuildMapping, and RegisterMappingForType can store it in a static dictionary
 * keyed by T, where later mappers pick it up in the constructor or in CheckMapping. Load runs a
 * query through Connection and calls each setter for every row. The insert and update methods call
 * each getter and either inline the values as literals from GetSQLFriendlyValue or bind them as
 * QueryParameter lists, sending at most 500 rows per statement.
 */
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping.Data;
using Pelbenor.Mapping.SQL;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Pelbenor.Mapping
{
    public class DBTableMapper<T>
    {
        /// <summary>
        /// Each closed DBTableMapper&lt;T&gt; has its own copy of this static dictionary, and the
        /// only key ever used is typeof(T). The stored list is the same object that gets assigned
        /// to MappingInfo, so Add or AddRange calls on a mapper that picked it up also change the
        /// registered list.
        /// </summary>
        private static ConcurrentDictionary<Type, List<TableMapping<T>>> _storedTypeMapping = new ConcurrentDictionary<Type, List<TableMapping<T>>>();

        /// <summary>
        /// Raised once per row in Load when at least one handler is attached. The handler gets the
        /// DataRow in TableRow and supplies the object to fill in NewInstance.
        /// </summary>
        public event EventHandler<NewUpRequestArgs<T>> RequestNewInstance;

        /// <summary>
        /// When false, Load throws if a mapping that has a setter names a column missing from the
        /// result table. When true, such mappings are skipped for that row.
        /// </summary>
        public bool IgnoreMissingColumns { get; set; }

        public IPelbenorDBConnection Connection { get; set; }

        public DBTableMapper():this(new V3SharedConnection())
        {
        }

        /// <summary>
        /// Starts as an empty list. The constructor swaps it for the registered list when T already
        /// has one, and CheckMapping does the same if the list is still empty when a query runs.
        /// </summary>
        public List<TableMapping<T>> MappingInfo { get; set; } = new List<TableMapping<T>>();

        public DBTableMapper(IPelbenorDBConnection con)
        {
            Connection = con;
            // Reuses a mapping stored earlier by RegisterMappingForType, so this mapper needs no
            // AddMapping calls. The reference is assigned, not copied.
            if (_storedTypeMapping.ContainsKey(typeof(T)))
            {
                MappingInfo = _storedTypeMapping[typeof(T)];
            }
        }
        /// <summary>
        /// The first argument is passed on as clearExistingMapping, so true (the default) replaces
        /// MappingInfo with the reflected list and false appends to it. DefaultSafeConverter
        /// converts values in every generated setter.
        /// </summary>
        public DBTableMapper<T> AutoBuildMapping(bool autoPersistState = true, params string[] ignoreProperties)
        {
            return AutoBuildMapping(autoPersistState, new DefaultSafeConverter(), ignoreProperties);
        }


        public DBTableMapper<T> AutoBuildMapping(bool clearExistingMapping, ISafeTypeConverter converter, params string[] ignoreProperties)
        {
            if (converter == null)
            {
                throw new ArgumentException("SafeTypeConverter is missing");
            }

            // Each property gets a mapping whose column name equals the property name, with
            // PropertyName left empty, so BuildOrderby finds these entries by column name.
            List<TableMapping<T>> autoMapping = BuildMapping(converter, ignoreProperties);
            if (clearExistingMapping)
            {
                // Replacing the reference leaves any registered list untouched. The AddRange
                // branch instead mutates whatever list MappingInfo points at, which may be the
                // shared registered one.
                MappingInfo = autoMapping;
            }
            else
            {
                MappingInfo.AddRange(autoMapping);
            }

            return this;
        }

        /// <summary>
        /// Creates a new column mapping entry that only sets the value when loading.
        /// The mapping has no value getter, so it is left out when generating an INSERT/UPDATE query
        /// </summary>
        public DBTableMapper<T> AddReadOnlyMapping(string colName, Action<T, object> valueDelegate)
        {
           
            // Insert and update paths filter on GetValue != null, so the null DataType of this
            // entry is never read there.
            MappingInfo.Add(new TableMapping<T>(colName, null, null, valueDelegate));
            return this;
        }

        /// <summary>
        /// This constructor leaves PropertyName empty, so BuildOrderby can only find this mapping
        /// by its column name.
        /// </summary>
        public DBTableMapper<T> AddMapping(string colName, Type dataType, Func<T, object> getValueDelegate, Action<T,object> setValueDelegate)
        {
            MappingInfo.Add(new TableMapping<T>(colName, dataType, getValueDelegate, setValueDelegate));
            return this;
        }

        /// <summary>
        /// doSkipOnUpdate keeps the column in INSERT statements but drops it from the SET list of
        /// both update methods.
        /// </summary>
        public DBTableMapper<T> AddMapping(string colName, Type dataType, Func<T, object> getValueDelegate, Action<T, object> setValueDelegate, bool doSkipOnUpdate)
        {
            MappingInfo.Add(new TableMapping<T>(colName, dataType, getValueDelegate, setValueDelegate, doSkipOnUpdate));
            return this;
        }

        /// <summary>
        /// Forwards with doSkipOnUpdate set to false and a new DefaultSafeConverter.
        /// </summary>
        public DBTableMapper<T> AddMapping(string colName, string propertyName)
        {
            return AddMapping(colName, propertyName, false);
        }

        public DBTableMapper<T> AddMapping(string colName, string propertyName, bool doSkipOnUpdate)
        {
            return AddMapping(colName, propertyName, doSkipOnUpdate, new DefaultSafeConverter());
        }

        /// <summary>
        /// Maps the given column to the property with the given name, using the given converter when setting the value
        /// </summary>
        public DBTableMapper<T> AddMapping(string colName, string propertyName, bool doSkipOnUpdate, ISafeTypeConverter converter)
        {
            // The property name is compared without case, so "customerid" matches CustomerId. The
            // first match in PropertyInfoCache.GetValueTypeProperties wins.
            PropertyInfo prop = PropertyInfoCache.GetValueTypeProperties(typeof(T)).FirstOrDefault(p => propertyName.Equals(p.Name, StringComparison.OrdinalIgnoreCase));

            if (prop == null)
            {
                throw new ArgumentException("Can not add mapping. No property with name " + propertyName + " was not found");
            }

            // Unlike the other AddMapping overloads, this one sets PropertyName, which lets
            // BuildOrderby address the column by property name. The setter passes the raw cell
            // through converter.SafeConvert to the property type before assigning it.
            MappingInfo.Add(new TableMapping<T>(colName, propertyName, prop.PropertyType,
                                                m => prop.GetValue(m),
                                                (src, value) => prop.SetValue(src, converter.SafeConvert(value, prop.PropertyType)),
                                                doSkipOnUpdate));
            return this;
        }

        /// <summary>
        /// Stores the current MappingInfo list as the shared mapping for T. A second registration
        /// for the same T throws, so callers must register once per T.
        /// </summary>
        public void RegisterMappingForType()
        {
            if (_storedTypeMapping.ContainsKey(typeof(T)))
            {
                throw new Exception("Mapping for type " + typeof(T).FullName + " is already registered");
            }

            // TryAdd can still return false if another thread registers T between the ContainsKey
            // check and this call.
            if (!_storedTypeMapping.TryAdd(typeof(T), MappingInfo))
            {
                throw new Exception("Failed to add mapping for " + typeof(T).FullName);
            }

        }

        /// <summary>
        /// Entries with a blank ColumnName are skipped. With alias "c" and columns Id and Name the
        /// result is "c.Id, c.Name"; without an alias it is "Id, Name".
        /// </summary>
        public string GetColumnNames(string tableAlias = null)
        {
            if(MappingInfo == null)
            {
                return string.Empty;
            }

            return string.Join(", ",MappingInfo.Where(m => !string.IsNullOrWhiteSpace(m.ColumnName))
                                    .Select(m => string.IsNullOrWhiteSpace(tableAlias) ? m.ColumnName : tableAlias + "." + m.ColumnName));
        }

        /// <summary>
        /// Each argument is a property or column name, optionally followed by asc or desc. With no
        /// arguments the result is an empty string.
        /// </summary>
        public string BuildOrderby(params string[] propertyNames)
        {
            if(propertyNames == null || propertyNames.Length == 0)
            {
                return string.Empty;
            }

            List<string> sqlList = new List<string>();
            foreach(string name in propertyNames)
            {
                // The name is lowered and the asc/desc words are stripped. For "CreatedDate desc",
                // prop is "createddate desc", desc is true and sqlOrderBy becomes "createddate".
                string prop = name.ToLower();
                bool desc = name.Contains("desc");

                string sqlOrderBy = prop.Replace("desc","").Replace("asc","").Trim();

                // Property names are tried before column names, and both comparisons lower the
                // mapped names first.
                TableMapping<T> mapping = MappingInfo.FirstOrDefault(m => m.PropertyName?.ToLower() == sqlOrderBy)
                                          ?? MappingInfo.FirstOrDefault(m => !string.IsNullOrWhiteSpace(m.ColumnName) && m.ColumnName.ToLower() == sqlOrderBy);

                // Unknown names throw instead of reaching the SQL, so only mapped column names end
                // up in the clause.
                if(mapping == null || string.IsNullOrWhiteSpace(mapping.ColumnName))
                {
                    throw new ArgumentException("Can not sort by " + name + ". No mapped property or column with that name was found");
                }

                // The output always uses the mapping's ColumnName as written in the mapping, even
                // when the match came through PropertyName.
                sqlOrderBy = mapping.ColumnName;

                if (desc)
                {
                    sqlOrderBy += " desc";
                }

                sqlList.Add(sqlOrderBy);
            }

            // For ("Name", "CreatedDate desc") with matching mappings the result is "Order by
            // Name, CreatedDate desc".
            return "Order by " + string.Join(", ", sqlList);
        }

        public SqlFilterBuilder<T> GetFilterBuilder()
        {
            // The builder receives the same list instance that this mapper uses.
            return new SqlFilterBuilder<T>(MappingInfo);
        }

        /// <summary>
        /// Returns default(T) when no row comes back. SingleOrDefault throws if the query yields
        /// more than one row.
        /// </summary>
        public T LoadSingle(string query)
        {
            List<T> entites = Load(query);
            if(entites == null)
            {
                return default(T);
            }
            return entites.SingleOrDefault();
        }
        public List<T> Load(string query)
        {
            // Declared outside the try so that the catch block can name the column whose setter
            // was running.
            TableMapping<T> currentColumnMap = null;
            try
            {
                List<T> entities = new List<T>();

                DataTable dt;
                // A false return becomes a QueryException carrying the connection's last error
                // message and the SQL text.
                if (!Connection.QueryForDataTable(query, out dt))
                {
                    throw new QueryException("Spørring feilet i databasen. " + Connection.GetLastErrorMessage("") + ".\r\n Sql=" + query);
                }

                // When dt.IsNullOrEmpty() holds, an empty list returns before CheckMapping runs,
                // so a missing mapping only throws when there are rows to fill.
                if (dt.IsNullOrEmpty())
                {
                    return entities;
                }

                CheckMapping();

                foreach (DataRow r in dt.Rows)
                {
                    T entity = CreateNewInstance(r);

                    // Entries without a setter are skipped, and read-only entries do take part.
                    // Cells are passed raw, so a database NULL reaches the setter as DBNull.Value
                    // and must be handled by the setter or its converter.
                    foreach (TableMapping<T> columnMap in MappingInfo.Where(s => s.SetValue != null))
                    {
                        currentColumnMap = columnMap;
                        //if the column exsists in datatable, then set it
                        if (dt.Columns.Contains(columnMap.ColumnName))
                        {
                            columnMap.SetValue(entity, r[columnMap.ColumnName]);
                        }
                        else if (IgnoreMissingColumns == false)
                        {
                            throw new Exception("Mapping failed. Column " + columnMap.ColumnName + " was not found int datatable");
                        }
                    }

                    entities.Add(entity);
                }


                return entities;
            }
            catch (Exception ex)
            {
                // The new exception carries the column name and the text from ex.GetAllMessages(),
                // but it has no inner exception. All other errors are logged and rethrown
                // unchanged.
                if (currentColumnMap != null)
                {
                    var exNew = new Exception("Error when setting value from column " + currentColumnMap.ColumnName + ": " + ex.GetAllMessages());
                    PELBENORHelper.LogException(new StackFrame(), exNew);
                    throw exNew;
                }
                PELBENORHelper.LogException(new StackFrame(), ex);

                throw;
            }
        }

        /// <summary>
        /// Falls back to the registered list for T when MappingInfo is empty, which covers mappers
        /// created before RegisterMappingForType ran. It throws when neither list has entries.
        /// </summary>
        private void CheckMapping()
        {
            //check if we got mapping
            if (MappingInfo.IsNullOrEmplty())
            {
                if (_storedTypeMapping.ContainsKey(typeof(T)))
                {
                    MappingInfo = _storedTypeMapping[typeof(T)];
                }

                //no mapping found that is valid. Abort
                if (MappingInfo.IsNullOrEmplty())
                {
                    throw new Exception("No mapping data provided for type " + typeof(T).FullName);
                }

            }
        }
        /// <summary>
        /// Inserts given entity with all mapped columns to the database in given tablename
        /// </summary>
        public void InsertNew(T entity, string tableName)
        {
            // Wraps the entity in a one-item list so that the batching path below is shared.
            InsertNew(new List<T>() { entity }, tableName);
        }

        /// <summary>
        /// Inserts given entities with all mapped columns to the database in given tablename
        /// </summary>
        public void InsertNew(List<T> entities, string tableName)
        {
            string statement = null;
            try
            {
                if (entities == null || entities.Count == 0)
                {
                    throw new ArgumentException("No entites given. Missing or null");
                }

                if (string.IsNullOrWhiteSpace(tableName))
                {
                    throw new ArgumentException("Tablename not given. Param missing");
                }

                CheckMapping();

                // Set to true before the table name is translated and the statements run, and
                // reset to false in finally even when an exception escapes.
                Connection.DisableAutoPrefixMapping = true;

                // Only mappings that have a getter become columns. The same filter in the value
                // loop keeps values in the same order, for example "INSERT INTO <table> (Id, Name)
                // values ".
                string sql = "INSERT INTO " + Connection.TranslateTablePrefix(tableName) + " (" + 
                                       string.Join(", ", MappingInfo.Where(p => p.GetValue != null).Select(p => p.ColumnName)) + ") values ";


                List<string> colValues = new List<string>();
                foreach (T entity in entities)
                {
                    // Values are inlined as SQL literal text through GetSQLFriendlyValue, giving
                    // one parenthesised tuple per entity.
                    string[] values = MappingInfo.Where(p => p.GetValue != null).Select(p => GetSQLFriendlyValue(p.GetValue(entity), p.DataType)).ToArray();
                    colValues.Add("(" + string.Join(", ", values) + ")");
                }

                // Sends at most 500 tuples per statement, so 1200 entities become three statements
                // of 500, 500 and 200 rows.
                while (colValues.Count > 0)
                {
                    int takeValue = Math.Min(colValues.Count, 500);
                    var currentSegment = colValues.Take(takeValue);
                    statement = sql + " " + string.Join(",", currentSegment);

                    if (!Connection.Execute(statement))
                    {
                        throw new QueryException("Insert feilet på entitet av typen " + typeof(T).Name + ". " + Connection.GetLastErrorMessage(""));
                    }

                    // Removing the sent chunk from the front of the list ends the loop once
                    // nothing is left.
                    colValues.RemoveRange(0, takeValue);
                }
            }
            catch (QueryException qe)
            {
                PELBENORHelper.LogException(new StackFrame(), qe);
                // statement holds the last chunk that was built, which is the failing one when
                // Execute returned false.
                if (!string.IsNullOrWhiteSpace(statement))
                {
                    PELBENORHelper.LogException(new StackFrame(), new Exception("Failed INSERT query: " + statement));
                }
                throw;
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
                throw;
            }
            finally
            {
                // Runs on every exit path, including the argument checks that throw before the
                // flag was set.
                Connection.DisableAutoPrefixMapping = false;
            }
        }

        /// <summary>
        /// Inserts given entity with all mapped columns to the database in given tablename returning inserted value in given outPuitColumm
        /// Is only valid on identity columns, and will fail of no output is returned
        /// </summary>
        public object InsertNewWithOutPut(T entity, string tableName, string outPutColumn)
        {
            string statement = null;
            try
            {
                if (entity == null)
                {
                    throw new ArgumentException("No entity given. Missing or null");
                }

                if (string.IsNullOrWhiteSpace(tableName))
                {
                    throw new ArgumentException("Tablename not given. Param missing");
                }

                if (string.IsNullOrWhiteSpace(outPutColumn))
                {
                    throw new ArgumentException("Output column not given. Param missing");
                }

                CheckMapping();

                Connection.DisableAutoPrefixMapping = true;

                // Only mappings that have a getter are written.
                IEnumerable<TableMapping<T>> props = MappingInfo.Where(p => p.GetValue != null);
                string sql = "INSERT INTO " + Connection.TranslateTablePrefix(tableName) + " (" +
                                       string.Join(", ", props.Select(p => p.ColumnName)) + ") ";
                
                List<string> colValues = new List<string>();
                List<QueryParameter> args = new List<QueryParameter>();
                int currentArgNumber = 1;

                List<string> colParams = new List<string>();
                foreach (TableMapping<T> p in props)
                {
                    string paramName = string.Format("p{0}", currentArgNumber++);
                    colParams.Add("@" + paramName);
                    // Values are bound as @p1, @p2, … in mapping order. A null getter result
                    // becomes DBNull.Value.
                    args.Add(new QueryParameter(paramName,p.GetQueryDataType(), p.GetValue(entity) ?? DBNull.Value));
                }
                colValues.Add("(" + string.Join(", ", colParams) + ")");


                // Produces, for example, "INSERT INTO <table> (Name, Code)  OUTPUT INSERTED.Id
                // values (@p1, @p2)". The OUTPUT clause makes the insert return a result set, so
                // QueryForDataTable is used instead of Execute.
                statement = sql + " OUTPUT INSERTED." + outPutColumn +  " values " + string.Join(",", colValues);

                DataTable outputResult;
                if (!Connection.QueryForDataTable(statement, args, out outputResult ))
                {
                    throw new QueryException("Insert (med output) feilet på entitet av typen " + typeof(T).Name + ". " + Connection.GetLastErrorMessage(""));
                }

                // Returns the first cell of the first row. An empty result throws
                // IndexOutOfRangeException, which the general catch logs and rethrows.
                return outputResult.Rows[0][0];
                

            }
            catch (QueryException qe)
            {
                PELBENORHelper.LogException(new StackFrame(), qe);
                if (!string.IsNullOrWhiteSpace(statement))
                {
                    PELBENORHelper.LogException(new StackFrame(), new Exception("Failed INSERT query: " + statement));
                }
                throw;
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
                throw;
            }
            finally
            {
                Connection.DisableAutoPrefixMapping = false;
            }
        }

        public void InsertNewParamsTest(List<T> entities, string tableName)
        {
            string statement = null;
            try
            {
                if (entities == null || entities.Count == 0)
                {
                    throw new ArgumentException("No entites given. Missing or null");
                }

                if (string.IsNullOrWhiteSpace(tableName))
                {
                    throw new ArgumentException("Tablename not given. Param missing");
                }

                CheckMapping();

                Connection.DisableAutoPrefixMapping = true;

                IEnumerable<TableMapping<T>> props = MappingInfo.Where(p => p.GetValue != null);
                string sql = "INSERT INTO " + Connection.TranslateTablePrefix(tableName) + " (" +
                                       string.Join(", ", props.Select(p => p.ColumnName)) + ") values ";


                List<string> colValues = new List<string>();
                List<QueryParameter> args = new List<QueryParameter>();
                // Numbering restarts at 1 for each chunk, so a chunk of 500 entities with 4
                // columns uses @p1 through @p2000.
                int currentArgNumber = 1;
                for (int i = 0; i < entities.Count; i++)
                {
                    List<string> colParams = new List<string>();
                    foreach (TableMapping<T> p in props)
                    {
                        string paramName = string.Format("p{0}", currentArgNumber++);
                        colParams.Add("@" + paramName);
                        args.Add(new QueryParameter(paramName,p.GetQueryDataType(), p.GetValue(entities[i]) ?? DBNull.Value));
                    }
                    colValues.Add("(" + string.Join(", ", colParams) + ")");

                    // Flushes when 500 tuples have built up or when the last entity has been
                    // added. With 501 entities, the first statement carries 500 rows and the
                    // second carries one.
                    if(colValues.Count >= 500 || i == entities.Count - 1)
                    {
                        statement = sql + " " + string.Join(",", colValues);
                        if (!Connection.Execute(statement, args))
                        {
                            throw new QueryException("Insert feilet på entitet av typen " + typeof(T).Name + ". " + Connection.GetLastErrorMessage(""));
                        }

                        colValues.Clear();
                        // Both lists are emptied so that the next chunk starts fresh, with its own
                        // @p1 onward.
                        args.Clear();

                        currentArgNumber = 1;
                    }

                 
                }
               
            }
            catch (QueryException qe)
            {
                PELBENORHelper.LogException(new StackFrame(), qe);
                if (!string.IsNullOrWhiteSpace(statement))
                {
                    PELBENORHelper.LogException(new StackFrame(), new Exception("Failed INSERT query: " + statement));
                }
                throw;
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
                throw;
            }
            finally
            {
                Connection.DisableAutoPrefixMapping = false;
            }
        }

        /// <summary>
        /// Updates given entity in given tablename using given key field to match the same row uniquely
        /// </summary>
        public void Update(T entity, string tableName, TableMapping<T> pkField)
        {
            // Wraps the entity in a one-item list so that the batching path below is shared.
            Update(new List<T>() { entity }, tableName, pkField);
        }

        /// <summary>
        /// Updates all mapped columns for all entities in given tablename using the given pk property to filter the correct record in the table
        /// </summary>
        public void Update(List<T> entities, string tableName, TableMapping<T> pkField)
        {
            string statement = null;
            try
            {
                if (entities == null || entities.Count == 0)
                {
                    throw new ArgumentException("No entites given. Missing or null");
                }

                if (string.IsNullOrWhiteSpace(tableName))
                {
                    throw new ArgumentException("Tablename not given. Param missing");
                }

                CheckMapping();

                Connection.DisableAutoPrefixMapping = true;

                List<string> statements = new List<string>();

                foreach (T entity in entities)
                {
                    List<string> sets = new List<string>();

                    // SET gets one item per mapping that has a getter and is not marked
                    // DoSkipOnUpdate. The key column is included too, unless its own entry in
                    // MappingInfo is marked to be skipped.
                    foreach (TableMapping<T> prop in MappingInfo)
                    {
                        if(prop.GetValue == null || prop.DoSkipOnUpdate)
                        {
                            continue;
                        }

                        string colName = prop.ColumnName;
                        string value = GetSQLFriendlyValue(prop.GetValue(entity), prop.DataType);
                        sets.Add(colName + " = " + value);
                    }

                    // pkField does not have to be in MappingInfo, since only its ColumnName,
                    // GetValue and DataType are used. The result looks like "UPDATE <table> SET
                    // Name = 'A',Code = 3 where Id = 7".
                    statements.Add("UPDATE " + Connection.TranslateTablePrefix(tableName) + " SET " + string.Join(",", sets) 
                                  +" where " + pkField.ColumnName 
                                  +" = " + GetSQLFriendlyValue(pkField.GetValue(entity), pkField.DataType));
                }

                // Up to 500 UPDATE statements are joined with ";" and sent in one Execute call.
                while (statements.Count > 0)
                {
                    int takeValue = Math.Min(statements.Count, 500);
                    var currentSegment = statements.Take(takeValue);
                    statement = string.Join(";", currentSegment);
                    if (!Connection.Execute(statement))
                    {
                        throw new QueryException("Update feilet på entitet av typen " + typeof(T).Name + ". " + Connection.GetLastErrorMessage(""));
                    }

                    statements.RemoveRange(0, takeValue);
                }

            }
            catch (QueryException qe)
            {
                PELBENORHelper.LogException(new StackFrame(),qe);
                if (!string.IsNullOrWhiteSpace(statement))
                {
                    PELBENORHelper.LogException(new StackFrame(), new Exception("Failed update query: " + statement));
                }
                throw;
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
                throw;
            }
            finally
            {
                Connection.DisableAutoPrefixMapping = false;
            }
        }


        /// <summary>
        /// Same filtering and 500-statement chunks as Update, but every SET value and the key value
        /// are bound as parameters.
        /// </summary>
        public void UpdateParamsTest(List<T> entities, string tableName, TableMapping<T> pkField)
        {
            string statement = null;
            try
            {
                if (entities == null || entities.Count == 0)
                {
                    throw new ArgumentException("No entites given. Missing or null");
                }

                if (string.IsNullOrWhiteSpace(tableName))
                {
                    throw new ArgumentException("Tablename not given. Param missing");
                }

                CheckMapping();

                Connection.DisableAutoPrefixMapping = true;

                List<string> statements = new List<string>();

                int currentArgCounter = 1;

                // props is a deferred LINQ query, so it is evaluated again for each entity.
                IEnumerable<TableMapping<T>> props = MappingInfo.Where(m => m.GetValue != null && !m.DoSkipOnUpdate);

                List<QueryParameter> args = new List<QueryParameter>();
                for (int i = 0; i < entities.Count; i++)
                {
                    List<string> col_param_updates = new List<string>();
                    foreach (TableMapping<T> prop in props)
                    {
                        string argName = $"@p{currentArgCounter++}";
                        col_param_updates.Add(prop.ColumnName + " = " + argName);

                        args.Add(new QueryParameter(argName,prop.GetQueryDataType(),prop.GetValue(entities[i])));
                    }

                    // The key takes the next number after the SET parameters. With two updatable
                    // columns, the first entity uses @p1 and @p2 plus @p3 for the key, and the
                    // second uses @p4 to @p6.
                    string pkParamName = $"@p{currentArgCounter++}";
                    statements.Add("UPDATE " + Connection.TranslateTablePrefix(tableName) + " SET " + string.Join(",", col_param_updates) 
                                                      +" where " + pkField.ColumnName 
                                                      +" = " + pkParamName);
                    args.Add(new QueryParameter(pkParamName, pkField.GetQueryDataType(), pkField.GetValue(entities[i])));

                    //There is a limit to how big datasets can be sent to the database using parameters.
                    if (statements.Count >= 500 || i == (entities.Count-1))
                    {
                        // All statements in a chunk share one args list, which is why parameter
                        // numbers keep counting across statements until the flush.
                        statement = string.Join(";", statements);
                        if (!Connection.Execute(statement, args))
                        {
                            throw new QueryException("Update feilet på entitet av typen " + typeof(T).Name + ". " + Connection.GetLastErrorMessage(""));
                        }

                        //cleanup
                        statements.Clear();
                        args.Clear();
                        // Restarting at 1 is possible because args was just cleared.
                        currentArgCounter=1;
                    }

                    
                }
            }
            catch (QueryException qe)
            {
                PELBENORHelper.LogException(new StackFrame(),qe);
                if (!string.IsNullOrWhiteSpace(statement))
                {
                    PELBENORHelper.LogException(new StackFrame(), new Exception("Failed update query: " + statement));
                }
                throw;
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
                throw;
            }
            finally
            {
                Connection.DisableAutoPrefixMapping = false;
            }
        }

        /// <summary>
        /// Runs "DELETE FROM tablename WHERE where" with both strings inserted as given. Unlike the
        /// insert and update methods, it neither translates the table prefix nor sets
        /// DisableAutoPrefixMapping, and it does not log errors.
        /// </summary>
        public void Delete(string tablename, string where)
        {
            if (string.IsNullOrWhiteSpace(tablename))
            {
                throw new ArgumentException("tablename");
            }

            if (string.IsNullOrWhiteSpace(where))
            {
                throw new ArgumentException("where");
            }

            if (!Connection.Execute("DELETE FROM " + tablename + " WHERE " + where))
            {
                throw new Exception("Delete failed. " + Connection.GetLastErrorMessage(""));
            }
        }


        private T CreateNewInstance(DataRow row)
        {
            // Copying the event to a local keeps the null check and the call on the same delegate.
            EventHandler<NewUpRequestArgs<T>> handler = RequestNewInstance;
            if (handler == null)
            {
                // Activator.CreateInstance<T> needs a public parameterless constructor on T.
                return Activator.CreateInstance<T>();
            }


            NewUpRequestArgs<T> arg = new NewUpRequestArgs<T>() { TableRow = row };
            // With several handlers attached, each one gets the same arg, and NewInstance holds
            // whatever the last handler set.
            handler(this,arg);

            return arg.NewInstance;
        }
          

        /// <summary>
        /// Picks the literal format from the declared mapping type, not the runtime type, and
        /// returns the text "null" for a null value.
        /// </summary>
        internal static string GetSQLFriendlyValue(object value, Type dataType)
        {
            if(value == null)
            {
                return "null";
            }

            string strValue;
            if (dataType == typeof(string))
            {
                // Single quotes are doubled, so O'Neil becomes 'O''Neil'.
                strValue = string.Format("'{0}'", value.SafeToString().Replace("'", "''"));
            }
            else if (dataType == typeof(bool))
            {
                // true is written as -1 and false as 0.
                strValue = (bool)value ? "-1" : "0";
            }
            else if (dataType == typeof(DateTime))
            {
                // Uses a fixed ISO-like pattern, so the literal does not depend on the current
                // culture.
                strValue = string.Format("'{0}'", ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss"));
            }
            else if (dataType == typeof(DateTime?))
            {
                if ( ((DateTime?)value).HasValue )
                {
                    strValue = string.Format("'{0}'", ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss"));
                }
                else
                {
                    strValue = "null";
                }
            }
           
            else if (dataType.IsEnum)
            {
                strValue = ((int)value).ToString();

            }
            else
            {
                // Other types use SafeToString with commas swapped for dots, so a decimal rendered
                // as 3,5 under a comma-decimal culture becomes 3.5.
                strValue = value.SafeToString().Replace(',', '.');
            }

            return strValue;
        }

        private List<TableMapping<T>> BuildMapping(ISafeTypeConverter converter, params string[] ignoreProperties)
        {
            
            List<TableMapping<T>> mapping = new List<TableMapping<T>>();

            // ignoreProperties is compared without case.
            foreach (PropertyInfo prop in PropertyInfoCache.GetValueTypeProperties(typeof(T)).Where(p => ignoreProperties.Any(ign => ign.Equals(p.Name, StringComparison.OrdinalIgnoreCase)) == false))
            {
                // The lambdas capture prop and converter, so each entry reads and writes its own
                // property through reflection.
                mapping.Add(new TableMapping<T>(prop.Name,
                                                prop.PropertyType,
                                                m => prop.GetValue(m),
                                                (src, value) => prop.SetValue(src, converter.SafeConvert(value, prop.PropertyType))));
            }

            return mapping;
        }
    }
}
