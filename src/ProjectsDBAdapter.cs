/*
 * Reads and writes rows of the Projects table in a SQL Server Compact database, mapping each row
 * to and from a Project value object. Every method takes its connection from DBController through
 * GetConnection, and each write runs one parameterized statement inside its own transaction.
 * Failures are logged and rolled back rather than thrown, so callers see no error: a failed read
 * returns the projects read so far, and a failed insert that stops before the identity is read
 * leaves the project's Id as it was. InsertProject fills in the new Id, and after insert only
 * UpdateProjectGlobalId writes global_id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;
using TasksAndProjectsOutlookAddin;

namespace TasksAndProjectsOutlookAddin
{
    class ProjectsDBAdapter
    {
        internal static string TABLE_NAME = "Projects";

        public ProjectsDBAdapter()
        {
        }

        /// <summary>
        /// Every method below takes its connection from here and neither opens nor disposes it, so
        /// the connection's state is whatever DBController hands back.
        /// </summary>
        public SqlCeConnection GetConnection()
        {
            return DBController.GetSqlCeConnection();        
        }

        public List<Project> getAllProjects()
        {
            List<Project> projects = new List<Project>();            
            try
            {
                SqlCeConnection conn = GetConnection();
                using (SqlCeCommand comm = new SqlCeCommand("select id, global_id, name, notes, star from Projects order by id;", conn))
                {
                    using (SqlCeDataReader reader = comm.ExecuteReader())
                    {
                        // Column ordinals are resolved once before the loop, so each row is read
                        // by index instead of by repeated name lookups.
                        int idOrdinal = reader.GetOrdinal("id");
                        int globalIdOrdinal = reader.GetOrdinal("global_id");
                        int nameOrdinal = reader.GetOrdinal("name");
                        int notesOrdinal = reader.GetOrdinal("notes");
                        int starOrdinal = reader.GetOrdinal("star");
                        while (reader.Read())
                        {
                            Project project = new Project();
                            project.Id = reader.GetInt32(idOrdinal);
                            // A NULL global_id leaves GlobalId at whatever value a new Project
                            // starts with; InsertProject tests IsAssignedGlobalId to decide
                            // whether to write NULL.
                            if (!reader.IsDBNull(globalIdOrdinal))
                            {
                                project.GlobalId = reader.GetInt32(globalIdOrdinal);
                            }
                            // GetString and GetInt32 throw on a NULL name or star; such a row ends
                            // the loop, and the catch returns the projects already added.
                            project.Name = reader.GetString(nameOrdinal);
                            project.Note = reader.IsDBNull(notesOrdinal) ? "" : reader.GetString(notesOrdinal);
                            int star = reader.GetInt32(starOrdinal);
                            // Only the value 1 counts as starred; 0, or any other number such as
                            // 2, reads as false.
                            project.Star = star == 1;
                            projects.Add(project);
                        }
                    }
                }             
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(this.GetType().Name, "Error retrieving all Projects from DB", ex);
            }
            // Rows are added one at a time, so a failure partway through still returns a partial
            // list, and a failure before the first row returns an empty one.
            return projects;
        }

        public void DeleteProject(Project project)
        {
            SqlCeConnection connection = GetConnection();
            using (SqlCeTransaction transaction = connection.BeginTransaction())
            {
                string query = "delete from Projects where id = @ID;";
                using (SqlCeCommand comm = new SqlCeCommand(query, connection))
                {
                    // Deleting an id with no row, such as the 0 of a Project never inserted,
                    // affects no rows and raises no error.
                    comm.Parameters.Add(new SqlCeParameter("@ID", project.Id));
                    try
                    {
                        comm.Transaction = transaction;
                        comm.ExecuteNonQuery();
                        transaction.Commit(CommitMode.Immediate);
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and the transaction rolled back, and nothing is
                        // rethrown, so the caller cannot tell that the delete failed.
                        Logger.GetInstance().Error(this.GetType().Name, "Error deleting Project from DB", ex);
                        transaction.Rollback();
                    }
                }
            }
        }

        public void UpdateProject(Project project)
        {
            SqlCeConnection connection = GetConnection();
            using (SqlCeTransaction transaction = connection.BeginTransaction())
            {
                // global_id is not part of this update; UpdateProjectGlobalId writes it
                // separately.
                using (SqlCeCommand comm = new SqlCeCommand("Update Projects set name = @NAME, star = @STAR, notes = @NOTES where id = @ID;", connection))
                {
                    comm.Parameters.Add(new SqlCeParameter("@ID", project.Id));
                    // Names longer than 200 characters are cut to fit the nvarchar(200) column: a
                    // 250-character name stores its first 200 characters, and null passes through
                    // unchanged.
                    comm.Parameters.Add(new SqlCeParameter("@NAME", (project.Name != null && project.Name.Length > 200) ? project.Name.Substring(0, 200) : project.Name));
                    comm.Parameters.Add(new SqlCeParameter("@NOTES", project.Note));
                    comm.Parameters.Add(new SqlCeParameter("@STAR", project.Star ? 1 : 0));
                    try
                    {
                        comm.Transaction = transaction;
                        comm.ExecuteNonQuery();
                        transaction.Commit(CommitMode.Immediate);
                    }
                    catch (Exception ex)
                    {
                        Logger.GetInstance().Error(this.GetType().Name, "Error updating project in DB", ex);
                        transaction.Rollback();
                    }
                }
            }
        }

        public void InsertProject(Project project)
        {
            SqlCeConnection connection = GetConnection();
            using (SqlCeTransaction transaction = connection.BeginTransaction())
            {
                using (SqlCeCommand comm = new SqlCeCommand("insert into Projects (global_id, name, notes, star) values(@GLOBAL_ID, @NAME, @NOTES, @STAR);", connection))
                {
                    // The identity query shares the insert's connection and transaction, so
                    // @@IDENTITY yields the id generated by the insert run just before it.
                    using (SqlCeCommand ident = new SqlCeCommand("SELECT @@IDENTITY as NewID", connection))
                    {
                        try
                        {
                            // An unassigned GlobalId is written as DBNull, which getAllProjects
                            // reads back by leaving GlobalId untouched.
                            comm.Parameters.Add(new SqlCeParameter("@GLOBAL_ID", project.IsAssignedGlobalId() ? (object)project.GlobalId : Convert.DBNull)); 
                            comm.Parameters.Add(new SqlCeParameter("@NAME", (project.Name != null && project.Name.Length > 200) ? project.Name.Substring(0, 200) : project.Name));
                            comm.Parameters.Add(new SqlCeParameter("@NOTES", project.Note));
                            comm.Parameters.Add(new SqlCeParameter("@STAR", project.Star ? 1 : 0));
                            comm.Transaction = transaction;
                            ident.Transaction = transaction;
                            comm.ExecuteNonQuery();
                            // The scalar is unboxed as decimal and then narrowed with
                            // Decimal.ToInt32. It must be read after ExecuteNonQuery, while the
                            // insert's identity is current, and before Commit.
                            decimal newID = (decimal)ident.ExecuteScalar();
                            project.Id = Decimal.ToInt32(newID);
                            // CommitMode.Immediate flushes the change to the database file at
                            // commit instead of deferring the write.
                            transaction.Commit(CommitMode.Immediate);
                        }
                        catch (Exception ex)
                        {
                            Logger.GetInstance().Error(this.GetType().Name, "Error inserting project in DB", ex);
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        internal void UpdateProjectGlobalId(Project project)
        {
            SqlCeConnection connection = GetConnection();
            using (SqlCeTransaction transaction = connection.BeginTransaction())
            {
                using (SqlCeCommand comm = new SqlCeCommand("UPDATE projects SET global_id=@GLOBAL_ID where id=@ID", connection))
                {
                    // GlobalId is written as is, so call this once the project holds its assigned
                    // global id.
                    comm.Parameters.Add(new SqlCeParameter("@GLOBAL_ID", project.GlobalId));
                    comm.Parameters.Add(new SqlCeParameter("@ID", project.Id));
                    try
                    {
                        comm.Transaction = transaction;
                        comm.ExecuteNonQuery();
                        transaction.Commit(CommitMode.Immediate);
                    }
                    catch (Exception ex)
                    {
                        // This write rolls back before logging, where the others log first; either
                        // way the caller gets no exception.
                        transaction.Rollback();
                        Logger.GetInstance().Error(this.GetType().Name, "Error updating project global ID in DB", ex);
                    }
                }
            }
        }

        /// <summary>
        /// id is an identity column starting at 1 and stepping by 1, so a stored project never has
        /// the id 0 that new Project() starts with. notes defaults to NULL and star to 0.
        /// </summary>
        public const string CREATE_TABLE_SQL = "create table Projects (id int primary key IDENTITY(1,1), global_id int,name nvarchar(200), notes ntext default null, star int default 0);";
    }
}
