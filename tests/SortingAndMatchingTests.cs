/*
 * Tests ordering, equality and copying rules of the model classes in the current model and in the
 * older one reached through the VOS alias. The two binding lists sort starred items first and then
 * by name. Task-context links compare by context and order, not by task. The older Project and
 * TaskProject copy only some fields when copying or refreshing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TasksAndProjectsOutlookAddin;
using Xunit;
using VOS = TasksAndProjectsOutlookAddin.VOS;

namespace Tests
{
    public class SortingAndMatchingTests
    {
        private static Project NewProject(string name, bool star)
        {
            Project project = new Project(name);
            project.Star = star;
            return project;
        }

        private static Context NewContext(string name, bool star)
        {
            Context context = new Context(name);
            context.Star = star;
            return context;
        }

        [Fact]
        public void BindingListsSortStarredFirstThenByName()
        {
            ProjectBindingList projects = new ProjectBindingList();
            projects.Add(NewProject("B", false));
            projects.Add(NewProject("Z", true));
            projects.Add(NewProject("A", false));
            projects.Add(NewProject("C", true));
            // Starred items come first, each group sorted by name, so the stored order B, Z, A, C
            // becomes C, Z, A, B.
            projects.ApplyTheSort();
            Assert.Equal(new[] { "C", "Z", "A", "B" }, projects.Select(p => p.Name).ToArray());

            VOS.ContextBindingList contexts = new VOS.ContextBindingList();
            contexts.Add(NewContext("Phone", false));
            contexts.Add(NewContext("Office", true));
            contexts.Add(NewContext("Errands", false));
            contexts.ApplyTheSort();
            Assert.Equal(new[] { "Office", "Errands", "Phone" }, contexts.Select(c => c.Name).ToArray());
        }

        [Fact]
        public void TaskContextEqualityNeedsSameContextAndOrderAndSortsByContext()
        {
            Context office = NewContext("Office", true);
            Context phone = NewContext("Phone", false);
            TaskContext first = new TaskContext(new Task("a"), office, 1);

            // The task is ignored: links to different tasks are equal when context and order
            // match.
            Assert.True(first.Equals(new TaskContext(new Task("b"), office, 1)));
            Assert.False(first.Equals(new TaskContext(null, office, 2)));
            Assert.False(first.Equals(new TaskContext(null, phone, 1)));
            // The hash set finds an equal link, so GetHashCode agrees with Equals for links that
            // have a context.
            Assert.Contains(new TaskContext(null, office, 1), new HashSet<TaskContext> { first });
            TaskContext noContext = new TaskContext();
            // Equals returns false for a link with no context, even against itself.
            Assert.False(noContext.Equals(noContext));

            List<TaskContext> links = new List<TaskContext> { noContext, new TaskContext(null, phone, 1), first };
            // The sort orders by context, starred Office before Phone, and puts the link without a
            // context last.
            links.Sort();
            Assert.Same(first, links[0]);
            Assert.Same(noContext, links[2]);

            // The older model's links: those without a context sort last, equal to each other.
            VOS.TaskContext vosNoContext = new VOS.TaskContext();
            List<VOS.TaskContext> vosLinks = new List<VOS.TaskContext> { vosNoContext, new VOS.TaskContext(office, 2), new VOS.TaskContext() };
            vosLinks.Sort();
            Assert.Equal(new[] { office, null, null }, vosLinks.Select(l => l.Context).ToArray());
            Assert.Equal(0, vosNoContext.CompareTo(vosNoContext));
        }

        [Fact]
        public void OldProjectTogglesStarAndCopiesNameAndNoteOnly()
        {
            VOS.Project project = new VOS.Project();
            List<string> changed = new List<string>();
            project.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Toggling the star raises PropertyChanged once, for "StarImage" only, not for "Star".
            project.UiToggleStar();
            Assert.True(project.Star);
            Assert.Equal(new[] { "StarImage" }, changed.ToArray());
            Assert.NotNull(project.StarImage);

            VOS.Project other = new VOS.Project();
            other.Name = "Home";
            other.Note = "note";
            other.Id = 9;
            // copyFrom takes Name and Note only. The target keeps its own Star (still true) and
            // its own Id.
            project.copyFrom(other);
            Assert.Equal("Home", project.Name);
            Assert.Equal("note", project.Note);
            Assert.True(project.Star);
            Assert.NotEqual(9, project.Id);
        }

        [Fact]
        public void TaskProjectMatchesNamesWithAndWithoutCurlyBrackets()
        {
            VOS.Project home = new VOS.Project();
            home.Name = "{Home}";
            VOS.TaskProject link = new VOS.TaskProject(home, 1);
            // With false, the braces are ignored and case does not matter. With true, the braces
            // must appear in the argument, but case still does not matter.
            Assert.True(link.HasName("home", false));
            Assert.False(link.HasName("home", true));
            Assert.True(link.HasName("{HOME}", true));
        }

        [Fact]
        public void CreateOrUpdateProjectCopiesANewProjectAndRefreshesAnExistingOne()
        {
            VOS.Project fromDb = new VOS.Project();
            fromDb.Id = 4;
            fromDb.Name = "Garden";
            fromDb.Note = "seeds";
            fromDb.Star = true;

            VOS.TaskProject link = new VOS.TaskProject();
            // With no project yet, the link creates its own copy holding Id, Name, Note and Star.
            // The source object is not stored.
            link.CreateOrUpdateProject(fromDb);
            Assert.NotSame(fromDb, link.Project);
            // Id is compared as 4L because the project's Id is a long.
            Assert.Equal(new object[] { 4L, "Garden", "seeds", true },
                new object[] { link.Project.Id, link.Project.Name, link.Project.Note, link.Project.Star });
            Assert.Equal("Garden", link.ToString());

            VOS.Project existing = link.Project;
            existing.Note = "kept";
            fromDb.Name = "Yard";
            fromDb.Star = false;
            // With a project already present, it is updated in place: Name and Star are refreshed,
            // while the Note "kept" survives even though the source still holds "seeds".
            link.CreateOrUpdateProject(fromDb);
            Assert.Same(existing, link.Project);
            Assert.Equal("Yard", existing.Name);
            Assert.False(existing.Star);
            Assert.Equal("kept", existing.Note);
        }
    }
}
