/*
 * Serves anonymous GET endpoints that report the current states of video complexes. States come
 * from two injected stores, one for Piran and one for Bsp complexes. They are mapped to a shared
 * output model, and each is given its complex's details loaded from the database. The list
 * endpoint merges both stores, while the single endpoint chooses a store by the complex's stored
 * type.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ElmeRex.Context;
using ElmeRex.Context.Models;
using ElmeRex.States;
using ElmeRex.Web.API.Output.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElmeRex.Web.API.Controllers
{
    public class ComplexStatesController : ApiBaseController
    {
        private readonly IPiranStateStore _piranStateStore;
        private readonly IBspStateStore _bspStateStore;

        public ComplexStatesController(
            ILogger<ComplexStatesController> logger,
            ElmeRexContext context,
            IMapper mapper,
            IPiranStateStore piranStateStore,
            IBspStateStore bspStateStore) : base(logger, context, mapper)
        {
            _piranStateStore = piranStateStore;
            _bspStateStore = bspStateStore;
        }

        #region

        [AllowAnonymous]
        [HttpGet]
        public async Task<ActionResult<List<VideoComplexStateOutputModel>>> GetStates()
        {
            await Task.Yield();
            var piranCurrentStates = _piranStateStore.GetStates().CurrentStates;
            var bspCurrentStates = _bspStateStore.GetStates().CurrentStates;
            // Piran states come first, followed by Bsp states, all mapped to the same output
            // model.
            var states = piranCurrentStates
                .Select(item => _mapper.Map<VideoComplexStateOutputModel>(item))
                .Concat(bspCurrentStates.Select(item => _mapper.Map<VideoComplexStateOutputModel>(item))).ToList();
            // Only complexes that are active and have an active secure object are loaded, so a
            // state for an inactive complex finds no match below.
            var piranComplexes = await _context.PiranVideoComplexes
                .AsNoTracking()
                .Include(item => item.SecureObject)
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .ToListAsync();
            var bspComplexes = await _context.BspVideoComplexes
                .AsNoTracking()
                .Include(item => item.SecureObject)
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .ToListAsync();
            states.ForEach(state =>
            {
                // Each state's id is looked up in both lists, and SingleOrDefault throws if a list
                // holds the id twice. A Piran match wins; otherwise the Bsp match, possibly null,
                // is mapped.
                var piranComplex = piranComplexes.SingleOrDefault(item => item.Id == state.VideoComplexId);
                var bspComplex = bspComplexes.SingleOrDefault(item => item.Id == state.VideoComplexId);
                if (piranComplex != null)
                    state.VideoComplex = _mapper.Map<VideoComplexOutputModel>(piranComplex);
                else
                    state.VideoComplex = _mapper.Map<VideoComplexOutputModel>(bspComplex);
            });
            return Ok(states);
        }

        [AllowAnonymous]
        [HttpGet("{complexId:int}")]
        public async Task<ActionResult<List<VideoComplexStateOutputModel>>> GetState(int complexId)
        {
            await Task.Yield();
            // Existence and type are checked through the shared VideoComplexes set with the same
            // active filters, so an unknown or inactive id gets 404.
            VideoComplexModel complex = await _context.VideoComplexes
                .AsNoTracking()
                .Where(item => item.IsActive && item.SecureObject.IsActive)
                .SingleOrDefaultAsync(item => item.Id == complexId);
            if (complex == null)
                return NotFound($"Video complex with id {complexId} is not found");

            // This stays null when the store has no state for the id or the type is neither Piran
            // nor Bsp, and Ok is then returned with a null value.
            VideoComplexStateOutputModel state = null;
            if (complex.TypeEnum == VideoComplexTypeEnum.Piran)
            {
                // A null result from GetStates short-circuits the chain to null before mapping.
                state = _mapper.Map<VideoComplexStateOutputModel>(_piranStateStore.GetStates()?.CurrentStates
                    .SingleOrDefault(item => item.ComplexId == complexId));
                if (state != null)
                {
                    // The complex is reloaded from the Piran set and projected in the query, and
                    // SingleAsync throws if no row has this id.
                    state.VideoComplex = await _mapper.ProjectTo<VideoComplexOutputModel>(_context.PiranVideoComplexes
                        .AsNoTracking()
                        .Include(item => item.SecureObject)
                        .Where(item => item.Id == complexId))
                        .SingleAsync();
                }
            }
            else if (complex.TypeEnum == VideoComplexTypeEnum.Bsp)
            {
                state = _mapper.Map<VideoComplexStateOutputModel>(_bspStateStore.GetStates()?.CurrentStates
                    .SingleOrDefault(item => item.ComplexId == complexId));
                if (state != null)
                {
                    state.VideoComplex = await _mapper.ProjectTo<VideoComplexOutputModel>(_context.BspVideoComplexes
                        .AsNoTracking()
                        .Include(item => item.SecureObject)
                        .Where(item => item.Id == complexId))
                        .SingleAsync();
                }
            }
            return Ok(state);
        }

        #endregion
    }
}
