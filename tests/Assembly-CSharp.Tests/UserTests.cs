using Melbetix.PlatformLifecycle;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.UserManagement;
using Melbetix.SuperLucky.UserManagement.Simulated;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class UserTests
    {
        // J58: the simulated primary user signs in and out, each change sent to the game as a
        // PrimaryUserStateChangedEvent; the standalone lifecycle manager turns the window losing and regaining focus
        // into suspend and resume (a focus message that changes nothing sends nothing).
        [Fact]
        public void PrimaryUserSignsInAndOutAndFocusLossSuspendsThenResumes()
        {
            new SceneRun().Scene("Users", "{ 'objects': [ { 'name': 'Ground', 'components': [ ] } ] }").Start("Users").Frames(1);
            var users = new SimulatedUserManager();
            var seen = new System.Collections.Generic.List<UserState>();
            ApplicationEvents.Node.RegisterEventHandler<PrimaryUserStateChangedEvent>(e => seen.Add(e.User.GetState()));
            var user = (SimulatedUser)users.GetPrimaryUser();
            Assert.Equal(UserState.LoggedOut, user.GetState());
            user.SetState(UserState.LoggedIn);
            user.SetState(UserState.LoggedIn);
            user.SetState(UserState.LoggedOut);
            Assert.Equal(new[] { UserState.LoggedIn, UserState.LoggedOut }, seen);

            var lifecycle = new StandaloneLifecycleManager();
            int suspends = 0, resumes = 0;
            lifecycle.OnSuspend += (s, e) => suspends++;
            lifecycle.OnResume += (s, e) => resumes++;
            Engine.Focus(true);
            Engine.Focus(false);
            Assert.True(lifecycle.IsSuspended());
            Engine.Focus(false);
            Engine.Focus(true);
            Assert.Equal(1, suspends);
            Assert.Equal(1, resumes);
            Assert.False(lifecycle.InBackground());
        }
    }
}
