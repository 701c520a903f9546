/*
 * Character is content that owns an ordered list of commands plus the model content its model
 * comes from. Commands are appended directly or, while a parallel command is set, routed into that
 * parallel command instead; setParallelCommand and resetParallelCommand must bracket that span
 * with the same instance. The first scan of an active character inserts a content-load command,
 * then flattens each command's scan results and registers them as the renderer's play list for
 * this character. If no content was attached, the head child is used when it is a ModelContent.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    public class Character : Content
    {
        Content.Table __contentTable;
        public Content.Table contentTable
        {
            get
            {
                return __contentTable;
            }
            set
            {
                // Settable once only and never to null; a second assignment or a null value fails
                // the debug assert.
                Assert.Debug(__contentTable == null && value != null);
                __contentTable = value;
            }
        }

        List<CharacterCommand> __commands = new List<CharacterCommand>();
        ModelContent __content;
        ParallelCharacterCommand __parallelCommand;
        bool __commandInitialized;

        public Character(int id) : base(id, true)
        {
        }

        public override Model getModel()
        {
            // Falls back to the head child on first use; the result is null if there is still no
            // content.
            if (__content == null) attachDefaultContent();
            return __content == null ? null : __content.getModel();
        }

        public void attachContent(ModelContent _content)
        {
            __content = _content;
        }

        /// <summary>
        /// Runs only while no content is attached; a head child that is not a ModelContent fails
        /// the debug assert.
        /// </summary>
        void attachDefaultContent()
        {
            if (__content == null)
            {
                if (headChild is Content c && c is ModelContent m)
                {
                    __content = m;
                }
                else
                {
                    Assert.Debug(headChild == null);
                }
            }
        }

        public void setParallelCommand(ParallelCharacterCommand pcommand)
        {
            Assert.Debug(__parallelCommand == null);
            __parallelCommand = pcommand;
        }

        public void resetParallelCommand(ParallelCharacterCommand pcommand)
        {
            // Must be given the same instance that was set; the parallel span then ends and later
            // commands go to the plain list again.
            Assert.Debug(__parallelCommand != null && __parallelCommand == pcommand);
            __parallelCommand = null;
        }

        public List<CharacterCommand> commands { get { return __commands; } }

        public void addCommand(CharacterCommand cmd)
        {
            if (__parallelCommand == null)
            {
                __commands.Add(cmd);
            }
            else
            {
                __parallelCommand.addCommand(cmd);
            }
        }

        void initializeCommands()
        {
            if (!__commandInitialized)
            {
                if (__content == null) attachDefaultContent();
                var contentLoadCmd = new ContentLoadCommand(this);

                // insert at the last immediateMode command 
                var immediateIndex = __commands.Find(cmd => !cmd.immediateMode) as CharacterCommand;
                // Example: with [immediate, immediate, normal] the load command lands at index 2,
                // ahead of the first normal command. If every command is immediate, or the list is
                // empty, it is appended.
                if (immediateIndex != null)
                {
                    __commands.Insert(__commands.IndexOf(immediateIndex), contentLoadCmd);
                }
                else
                {
                    __commands.Add(contentLoadCmd);
                }

                // The flag stops later scans from inserting a second load command.
                __commandInitialized = true;
            }
        }

        public List<CharacterCommand> scanCommands(CharacterRenderer characterRenderer)
        {
            // Inactive characters return an empty list without initializing commands or
            // registering a play list.
            if (!characterRenderer.isInactiveCharacter(this))
            {
                initializeCommands();
                var l = Util.Flatten(commands.Map(cmd =>
                {
                    return cmd.scanCommands(characterRenderer);
                }));

                // Debug-only check that every scanned command's context character lies within this
                // character's subtree.
                Assert.DebugOnly(l.ForAll(c => isAncestorOf(c.contextCharacter)));
                characterRenderer.addPlayListFor(this, l);
                return l;
            }
            else
            {
                return new List<CharacterCommand>();
            }
        }

        public Character findCharacterWithTag(Tag tag)
        {
            return findContentWithTag(tag) as Character;
        }
    }
}
